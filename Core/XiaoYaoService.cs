using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Core.SettingService;
using FuncLib.XiaoYaoServices;

namespace FuncLib.TemService
{
    /// <summary>
    /// The XiaoYao emulator (instance MEmu, tools adb and memuc), and the current device: YeShen's
    /// when YshenORXiaoY is 1, else XiaoYao's. Every request to the helper plugin goes through
    /// PluginRequest, on the port that adb forwards.
    /// </summary>
    public static class XiaoYaoService
    {
        public const int AdvPort = 21503;
        /// <summary>3 until an emulator is chosen, then 0 for XiaoYao and 1 for YeShen.</summary>
        public static int YshenORXiaoY = 3;
        /// <summary>The helper plugin's port, forwarded by adb to the same port on the device.</summary>
        public static int AVScreenWord = 27183;
        /// <summary>Raised with a line by the start, stop and restart members.</summary>
        public static event Action<string> eoutLog;

        private const string Instance = "MEmu";
        private static readonly EmulatorAdb adb = new EmulatorAdb(GetPath, "adb", AdvPort);

        internal static EmulatorAdb Device
        {
            get { return YshenORXiaoY == 1 ? YeShenService.Adb : adb; }
        }

        /// <summary>The install folder from the settings when it exists, else "".</summary>
        public static string GetPath()
        {
            return Directory.Exists(SoftSetting.Setting.XiaoYaoPath) ? SoftSetting.Setting.XiaoYaoPath : "";
        }

        private static string Console(string args)
        {
            return EmulatorAdb.Execute(Path.Combine(GetPath(), "memuc"), args);
        }

        private static void Log(string line)
        {
            eoutLog?.Invoke(line);
        }

        #region 逍遥虚拟机
        public static void Run()
        {
            Log("启动逍遥虚拟机:" + Console("start -n " + Instance).Trim());
        }

        public static void Stop()
        {
            Log("停止逍遥虚拟机:" + Console("stop -n " + Instance).Trim());
        }

        /// <summary>Ends the emulator's processes by name.</summary>
        public static void KillProcess()
        {
            foreach (var name in new[] { "MEmu", "MEmuHeadless", "MEmuSVC" })
            {
                foreach (var process in Process.GetProcessesByName(name))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                    }
                }
            }
            Log("已结束逍遥虚拟机进程");
        }

        /// <summary>Starts again what KillProcess ended, and binds adb to it.</summary>
        public static void StartStopmenuProcess()
        {
            Run();
            SetBinding();
        }

        /// <summary>Whether adb devices lists the emulator.</summary>
        public static bool Binding()
        {
            return adb.CheckAdbDevices() == "OK";
        }

        /// <summary>Connects adb to the emulator; true when it connected.</summary>
        public static bool SetBinding()
        {
            return adb.Connect() == "OK";
        }

        private static string ConfigValue(string name, string key)
        {
            return Regex.Match(Console("getconfigex -n " + name + " " + key), @"Value:\s*(\d+)").Groups[1].Value;
        }

        public static void SetResolution(string name)
        {
            Console("setconfigex -n " + name + " resolution_width 540");
            Console("setconfigex -n " + name + " resolution_height 960");
        }

        /// <summary>True when the instance is already 540x960.</summary>
        public static bool IsNeedtoSetScreen(string name)
        {
            return ConfigValue(name, "resolution_width") == "540" && ConfigValue(name, "resolution_height") == "960";
        }

        /// <summary>True when the running YeShen instance is already 540x960.</summary>
        public static bool IsNeedtoSetScreenYeshen(string name)
        {
            return YeShenService.Adb.Shell("wm size").Contains("540x960");
        }

        /// <summary>
        /// Restarts the adb server and connects again; with alsoEmulator the emulator is stopped
        /// and run in between.
        /// </summary>
        public static void RestartAdvService(bool alsoEmulator = false)
        {
            adb.Adb("kill-server");
            if (alsoEmulator)
            {
                Stop();
                Run();
            }
            adb.Adb("start-server");
            Log("重启adb服务:" + adb.Connect());
        }
        #endregion

        #region 当前设备
        public static void Touch(int x, int y, int delay)
        {
            Device.Touch(x, y, delay);
        }

        public static void Touch(Point point, int delay)
        {
            Device.Touch(point.X, point.Y, delay);
        }

        public static void Keyevent(Keys key, int delay)
        {
            Device.Keyevent(key, delay);
        }

        public static bool CheckCurentPageName(string activity)
        {
            return Device.CheckCurentPageName(activity);
        }

        public static Bitmap Screenshot()
        {
            return Device.Screenshot();
        }

        public static List<Point> FindPic(string file)
        {
            return Device.FindPic(file);
        }

        public static void OpenPage(string component)
        {
            Device.OpenPage(component);
        }

        public static string CheckAdbDevices()
        {
            return Device.CheckAdbDevices();
        }

        /// <summary>The package's versionCode, "" when it is not installed.</summary>
        public static string GetAppInfo(string package)
        {
            return Regex.Match(Device.Shell("dumpsys package " + package), @"versionCode=(\d+)").Groups[1].Value;
        }

        public static bool UninstallAPK(string package)
        {
            return Device.Run("uninstall " + package).Contains("Success");
        }

        public static bool ExistFolder(string path)
        {
            var said = Device.Shell("ls -d " + path).Trim();
            return said != "" && !said.Contains("No such file");
        }

        public static void DeleteFolder(string path)
        {
            Device.Shell("rm -r " + path);
        }

        /// <summary>Clears the contacts provider, and with it the address book.</summary>
        public static void ClearNumberList()
        {
            Device.Shell("pm clear com.android.providers.contacts");
        }

        public static void SetInputMothed()
        {
            Device.SetInputMothed();
        }

        public static void SetInputMothedYUan()
        {
            Device.SetInputMothedYUan();
        }

        /// <summary>Forwards the port, then returns adb's list of forwards.</summary>
        public static string PortToProtResult(string port)
        {
            Device.Forward(port);
            return Device.Adb("forward --list");
        }

        public static string GetScreenWord()
        {
            return PluginRequest("screenword");
        }

        /// <summary>
        /// Sends one request line, its fields split by tabs, to the helper plugin and returns its
        /// reply line; the reason when the plugin cannot be reached.
        /// </summary>
        public static string PluginRequest(params string[] fields)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", AVScreenWord) { ReceiveTimeout = 60000 })
                using (var stream = client.GetStream())
                {
                    var request = Encoding.UTF8.GetBytes(string.Join("\t", fields) + "\n");
                    stream.Write(request, 0, request.Length);
                    return new StreamReader(stream, Encoding.UTF8).ReadLine() ?? "";
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is IOException)
            {
                return ex.Message;
            }
        }
        #endregion
    }
}
