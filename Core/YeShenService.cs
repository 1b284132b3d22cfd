using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Core.SettingService;
using FuncLib.XiaoYaoServices;

namespace FuncLib.TemService
{
    /// <summary>
    /// The YeShen emulator: instance Nox, tools nox_adb and NoxConsole, device 127.0.0.1:62001.
    /// </summary>
    public static class YeShenService
    {
        private const string Instance = "Nox";
        internal static readonly EmulatorAdb Adb = new EmulatorAdb(GetPath, "nox_adb", 62001);

        /// <summary>The install folder from the settings when it exists, else "".</summary>
        public static string GetPath()
        {
            return Directory.Exists(SoftSetting.Setting.YeShenPath) ? SoftSetting.Setting.YeShenPath : "";
        }

        private static string Console(string args)
        {
            return EmulatorAdb.Execute(Path.Combine(GetPath(), "NoxConsole"), args);
        }

        /// <summary>"OK" when adb connects to the emulator, else what adb said.</summary>
        public static string ConectSucess()
        {
            return Adb.Connect();
        }

        public static bool IsConectSucess()
        {
            return ConectSucess() == "OK";
        }

        /// <summary>Whether adb devices lists the emulator.</summary>
        public static bool Binding()
        {
            return Adb.CheckAdbDevices() == "OK";
        }

        /// <summary>Sets the instance to 540x960, then launches it.</summary>
        public static void SetStyle()
        {
            Console("modify -name:" + Instance + " -resolution:540,960,240");
            Console("launch -name:" + Instance);
        }

        public static void stopyeshen()
        {
            Console("quit -name:" + Instance);
        }

        public static void Stopquit()
        {
            Console("quitall");
        }

        public static void Addapk(string path)
        {
            Adb.Install(path);
        }

        public static void PortToProt(string port)
        {
            Adb.Forward(port);
        }

        public static void SetInputMothed()
        {
            Adb.SetInputMothed();
        }

        public static void Touch(int x, int y, int delay)
        {
            Adb.Touch(x, y, delay);
        }

        public static void Touch(Point point, int delay)
        {
            Adb.Touch(point.X, point.Y, delay);
        }

        public static void Keyevent(Keys key, int delay)
        {
            Adb.Keyevent(key, delay);
        }

        public static bool CheckCurentPageName(string activity)
        {
            return Adb.CheckCurentPageName(activity);
        }

        public static Bitmap Screenshot()
        {
            return Adb.Screenshot();
        }

        public static List<Point> FindPic(string file)
        {
            return Adb.FindPic(file);
        }

        public static void OpenPage(string component)
        {
            Adb.OpenPage(component);
        }

        public static string GetScreenWord()
        {
            return XiaoYaoService.GetScreenWord();
        }
    }
}
