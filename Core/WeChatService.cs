using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Core.FriendOperation;
using FuncLib.PublicService;
using FuncLib.TemService;
using ModelService;
using Newtonsoft.Json.Linq;

namespace Core.WeChatServices
{
    /// <summary>
    /// The chat app and the helper plugin on the current device of XiaoYaoService: installs and
    /// checks, the plugin requests of the friend operations, and the exports of the friends the
    /// pick operation collected.
    /// </summary>
    public static class WeChatService
    {
        private const string WeChatPackage = "com.tencent.mm";
        private const string PluginPackage = "com.rwx.apphelp";

        /// <summary>One friend as the plugin lists it.</summary>
        public class WeChatFriendInfo
        {
            public string WeChat { get; set; }
            public string NickName { get; set; }
            public SexType Sex { get; set; }
            public string Region { get; set; }
            public int Activity { get; set; }

            public override string ToString()
            {
                return string.Join("  ", WeChat, NickName, Sex, Region, Activity);
            }
        }

        #region 安装检测
        /// <summary>"OK" when the package is installed, else what the device said.</summary>
        private static string CheckInstall(string package)
        {
            var said = XiaoYaoService.Device.Shell("pm list packages " + package);
            if (said.Split('\n').Any(line => line.Trim() == "package:" + package))
            {
                return "OK";
            }
            return said.Trim() == "" ? "未安装" : said.Trim();
        }

        /// <summary>Checks up to three times, a second apart, until the package is found.</summary>
        private static string CheckThree(string package)
        {
            var result = CheckInstall(package);
            for (int i = 1; i < 3 && result != "OK"; i++)
            {
                Thread.Sleep(1000);
                result = CheckInstall(package);
            }
            return result;
        }

        private static string ApkPath(string name)
        {
            return Path.Combine(PathService.APKPackagesPath, name);
        }

        public static string CheckWeChatApkInstall()
        {
            return CheckInstall(WeChatPackage);
        }

        public static string CheckThreeWeChatApkInstall()
        {
            return CheckThree(WeChatPackage);
        }

        public static void SetupWeChatApk()
        {
            XiaoYaoService.Device.Install(ApkPath("weixin_800.apk"));
        }

        public static string CheckGetScreenWordApp()
        {
            return CheckInstall(PluginPackage);
        }

        public static string CheckThreeGetScreenWordApp()
        {
            return CheckThree(PluginPackage);
        }

        public static void SetupGetScreenWordApp()
        {
            XiaoYaoService.Device.Install(ApkPath("rwxapphelp.apk"));
        }

        public static void PusheWeChatApk()
        {
            XiaoYaoService.Device.Push(ApkPath("weixin_800.apk"), "/sdcard/");
        }

        public static void Open_WeChat()
        {
            XiaoYaoService.Device.OpenPage(WeChatPackage + "/com.tencent.mm.ui.LauncherUI");
        }

        public static void ClearWeChatData()
        {
            XiaoYaoService.Device.Shell("pm clear " + WeChatPackage);
        }
        #endregion

        #region 插件操作
        /// <summary>
        /// One plugin request; its result, or an InvalidOperationException with the plugin's error.
        /// </summary>
        private static JToken Plugin(params string[] fields)
        {
            var reply = XiaoYaoService.PluginRequest(fields);
            var json = reply.StartsWith("{") ? JObject.Parse(reply) : new JObject { ["error"] = reply };
            if (json["error"] != null)
            {
                throw new InvalidOperationException((string)json["error"]);
            }
            return json["result"];
        }

        public static void Login(string id, string password)
        {
            Plugin("login", id, password);
        }

        public static List<WeChatFriendInfo> GetFriends()
        {
            return Plugin("friends").ToObject<List<WeChatFriendInfo>>();
        }

        public static void DeleteFriend(string weChat)
        {
            Plugin("delete", weChat);
        }

        /// <summary>Sends a message; true when the friend has deleted this account.</summary>
        public static bool SendMessage(string weChat, string text)
        {
            return (string)Plugin("send", weChat, text) == "deleted";
        }

        public static void SetNick(string nick)
        {
            Plugin("nick", nick);
        }

        public static void SetSignature(string signature)
        {
            Plugin("signature", signature);
        }

        public static void SetSex(SexType sex)
        {
            Plugin("sex", sex.ToString());
        }

        /// <summary>Pushes the local image to /sdcard/Pictures/, then makes it the head image.</summary>
        public static void SetHeadImg(string localPath)
        {
            var remotePath = "/sdcard/Pictures/" + Path.GetFileName(localPath);
            XiaoYaoService.Device.Push(localPath, remotePath);
            Plugin("headimg", remotePath);
        }
        #endregion

        #region 导出好友
        /// <summary>Writes the lines into Export\, opens the file through the shell and returns it.</summary>
        private static string Export(string name, string extension, IEnumerable<string> lines)
        {
            Directory.CreateDirectory(PathService.ExportPath);
            var path = Path.Combine(PathService.ExportPath, name + DateTime.Now.ToString("_yyyyMMddHHmmss") + extension);
            File.WriteAllLines(path, lines, new UTF8Encoding(true));
            try
            {
                Process.Start(path);
            }
            catch
            {
            }
            return path;
        }

        private static string CsvField(object value)
        {
            return "\"" + Convert.ToString(value).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>CSV for Excel, UTF-8 with BOM, with a header row.</summary>
        public static string OutFriendInfoToExcel()
        {
            var rows = FriendOperationService.lstFriendInfo.Select(f => string.Join(",",
                new object[] { f.WeChat, f.NickName, f.Sex, f.Region, f.Activity }.Select(CsvField)));
            return Export("好友信息", ".csv", new[] { "微信号,昵称,性别,地区,活跃度" }.Concat(rows));
        }

        public static string OutFriendInfoToTxt()
        {
            return Export("好友信息", ".txt", FriendOperationService.lstFriendInfo.Select(f => f.ToString()));
        }

        public static string OutWeChatToTxt()
        {
            return Export("微信号", ".txt", FriendOperationService.lstFriendInfo.Select(f => f.WeChat));
        }
        #endregion
    }

    /// <summary>The environment check of the emulator page.</summary>
    public static class RuntimeCheck
    {
        /// <summary>Reports one line for each check.</summary>
        public static void CheckBase(Action<string> log)
        {
            log("逍遥虚拟机路径:" + XiaoYaoService.GetPath());
            log("夜神虚拟机路径:" + YeShenService.GetPath());
            log("adb服务:" + XiaoYaoService.CheckAdbDevices());
            log("微信:" + WeChatService.CheckWeChatApkInstall());
            log("通讯插件:" + WeChatService.CheckGetScreenWordApp());
            log("端口:" + XiaoYaoService.PortToProtResult(XiaoYaoService.AVScreenWord.ToString()).Trim());
            log("通讯服务:" + XiaoYaoService.GetScreenWord());
        }
    }
}
