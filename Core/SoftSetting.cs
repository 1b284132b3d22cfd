using System.IO;
using System.Xml.Serialization;
using FuncLib.PublicService;
using ModelService;

namespace Core.SettingService
{
    /// <summary>
    /// The program's settings, loaded once from Data\Setting.xml (defaults when the file is
    /// missing) and written back by Save().
    /// </summary>
    public class SoftSetting
    {
        public static SoftSetting Setting { get; } = Load();

        public static string FilePath
        {
            get { return Path.Combine(PathService.DataPath, "Setting.xml"); }
        }

        public bool WindowSreenStyle { get; set; }
        /// <summary>The chosen emulator: 0 XiaoYao, 1 YeShen.</summary>
        public int Select_xuniji { get; set; }
        public int Operation_FriendActivity { get; set; }
        public int Operation_StartLocation { get; set; }
        public bool Operation_AccountIsLoop { get; set; }
        /// <summary>Seconds to wait between two accounts.</summary>
        public int Operation_AccountDelay { get; set; }
        public bool Operation_LoginIsLoop { get; set; }
        public SexType SexMod { get; set; } = SexType.None;
        public EnumerationSelectMod Circle_MsgSelectMod { get; set; }
        /// <summary>0 takes the nicks in order, 1 at random; the same for the two below.</summary>
        public int Operation_Nick_Select { get; set; }
        public int Operation_Signature_Select { get; set; }
        public int Operation_HeadImg_Select { get; set; }
        /// <summary>XiaoYao's install folder, which holds adb and memuc.</summary>
        public string XiaoYaoPath { get; set; } = @"C:\Program Files\Microvirt\MEmu";
        /// <summary>YeShen's install folder, which holds nox_adb and NoxConsole.</summary>
        public string YeShenPath { get; set; } = @"C:\Program Files (x86)\Nox\bin";

        private static SoftSetting Load()
        {
            if (!File.Exists(FilePath))
            {
                return new SoftSetting();
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return (SoftSetting)new XmlSerializer(typeof(SoftSetting)).Deserialize(stream);
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(PathService.DataPath);
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(SoftSetting)).Serialize(stream, Setting);
            }
        }
    }
}
