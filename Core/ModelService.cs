using System;

namespace ModelService
{
    /// <summary>
    /// A text with an identity of its own: the page finds an edited item again by Guid, while
    /// Contains and Remove compare by String.
    /// </summary>
    public class GUIDstring
    {
        public Guid Guid { get; } = Guid.NewGuid();
        public string String { get; set; }

        public GUIDstring(string str)
        {
            String = str;
        }

        public static explicit operator GUIDstring(string str)
        {
            return new GUIDstring(str);
        }

        public override bool Equals(object obj)
        {
            return obj is GUIDstring other && other.String == String;
        }

        public override int GetHashCode()
        {
            return String == null ? 0 : String.GetHashCode();
        }
    }

    /// <summary>
    /// One entry of a combo box that shows Name and stands for SelectedEnum.
    /// </summary>
    public class SelectedItemBindEnum<T>
    {
        public string Name { get; }
        public T SelectedEnum { get; }

        public SelectedItemBindEnum(string name, T value)
        {
            Name = name;
            SelectedEnum = value;
        }
    }

    public enum EnumerationSelectMod { Sequence, Random }

    public enum SexType { Boy, Girl, None }
}
