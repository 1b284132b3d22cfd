using System;
using System.IO;

namespace FuncLib.PublicService
{
    /// <summary>
    /// The program's folders, each under its base directory.
    /// </summary>
    public static class PathService
    {
        public static string APKPackagesPath { get { return Folder("APKPackages"); } }
        public static string WorkLogPath { get { return Folder("WorkLog"); } }
        public static string DataPath { get { return Folder("Data"); } }
        public static string ExportPath { get { return Folder("Export"); } }
        public static string ImagesPath { get { return Folder("Images"); } }

        private static string Folder(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }
    }
}

namespace quaravel.WeChat.Core.Util.Outlog
{
    using FuncLib.PublicService;

    public static class Outlog
    {
        /// <summary>
        /// Appends "HH:mm:ss  text" to the day's file WorkLog\yyyy-MM-dd.txt.
        /// </summary>
        public static void OutWorkLog(string text)
        {
            var now = DateTime.Now;
            Directory.CreateDirectory(PathService.WorkLogPath);
            File.AppendAllText(Path.Combine(PathService.WorkLogPath, now.ToString("yyyy-MM-dd") + ".txt"),
                now.ToString("HH:mm:ss") + "  " + text + Environment.NewLine);
        }
    }
}

namespace FuncLib.XiaoYaoServices
{
    /// <summary>Android key codes sent with input keyevent.</summary>
    public enum Keys
    {
        KEYCODE_BACK = 4,
        KEYCODE_SPACE = 62,
    }
}
