using System;
using System.IO;
using Core.SettingService;
using FuncLib.TemService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// Points the settings at the emulator stand-ins in stubs/ and gives each test two new
    /// emulators, stopped, with no listener left from an earlier test.
    /// </summary>
    public abstract class Stand : IDisposable
    {
        public static readonly string Stubs = FindStubs();

        protected Stand()
        {
            SoftSetting.Setting.XiaoYaoPath = Path.Combine(Stubs, "xiaoyao");
            SoftSetting.Setting.YeShenPath = Path.Combine(Stubs, "yeshen");
            XiaoYaoService.YshenORXiaoY = 0;
            Dispose();
        }

        private static string FindStubs()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(folder, "stubs");
        }

        /// <summary>The state folder of one stand-in: xiaoyao or yeshen.</summary>
        public static string DeviceFolder(string kind)
        {
            return Path.Combine(Stubs, kind, "device");
        }

        public static void WriteWeChat(string kind, string json)
        {
            Directory.CreateDirectory(DeviceFolder(kind));
            File.WriteAllText(Path.Combine(DeviceFolder(kind), "wechat.json"), json);
        }

        public static string ReadWeChat(string kind)
        {
            return File.ReadAllText(Path.Combine(DeviceFolder(kind), "wechat.json"));
        }

        /// <summary>Ends both stand-ins' plugin listeners and forgets their state.</summary>
        public void Dispose()
        {
            EmulatorAdb.Execute(Path.Combine(Stubs, "xiaoyao", "adb"), "kill-server");
            EmulatorAdb.Execute(Path.Combine(Stubs, "yeshen", "nox_adb"), "kill-server");
            foreach (var kind in new[] { "xiaoyao", "yeshen" })
            {
                if (Directory.Exists(DeviceFolder(kind)))
                {
                    Directory.Delete(DeviceFolder(kind), true);
                }
            }
        }
    }
}
