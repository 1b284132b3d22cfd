/*
 * Tests the emulator-level chat-app services: installing and opening the app and plugin on
 * XiaoYao, installing them on YeShen through Addapk, logging out by clearing app data, the three
 * friend exports, and the CheckBase report. Each test starts from the stopped, empty emulators
 * that Stand's constructor prepares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Core.FriendOperation;
using Core.WeChatServices;
using FuncLib.PublicService;
using FuncLib.TemService;
using ModelService;
using Xunit;

namespace Core.Tests
{
    public class WeChatTests : Stand
    {
        [Fact]
        public void XiaoYao_gets_the_chat_app_and_the_plugin_installed_pushed_and_opened()
        {
            XiaoYaoService.Run();
            // On a fresh emulator, both the app check and the plugin check report something other
            // than OK.
            Assert.NotEqual("OK", WeChatService.CheckWeChatApkInstall());
            Assert.NotEqual("OK", WeChatService.CheckThreeGetScreenWordApp());
            WeChatService.SetupWeChatApk();
            WeChatService.SetupGetScreenWordApp();
            Assert.Equal("OK", WeChatService.CheckThreeWeChatApkInstall());
            Assert.Equal("OK", WeChatService.CheckGetScreenWordApp());

            WeChatService.PusheWeChatApk();
            // After the push, the package file is on the device's sdcard as well as installed.
            Assert.True(XiaoYaoService.ExistFolder("/sdcard/weixin_800.apk"));
            WeChatService.Open_WeChat();
            Assert.True(XiaoYaoService.CheckCurentPageName("com.tencent.mm.ui.LauncherUI"));
        }

        [Fact]
        public void YeShen_gets_the_chat_app_and_the_plugin_through_Addapk_as_the_page_does()
        {
            YeShenService.SetStyle();
            // Setting this to 1 sends WeChatService's checks to YeShen instead of XiaoYao.
            XiaoYaoService.YshenORXiaoY = 1;
            Assert.NotEqual("OK", WeChatService.CheckWeChatApkInstall());
            YeShenService.Addapk(Path.Combine(PathService.APKPackagesPath, "weixin_800.apk"));
            YeShenService.Addapk(Path.Combine(PathService.APKPackagesPath, "rwxapphelp.apk"));
            Assert.Equal("OK", WeChatService.CheckWeChatApkInstall());
            Assert.Equal("OK", WeChatService.CheckGetScreenWordApp());
            YeShenService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");
            // The screen-word port must be forwarded before GetScreenWord can return the plugin's
            // "result" JSON.
            YeShenService.PortToProt(XiaoYaoService.AVScreenWord.ToString());
            Assert.Contains("\"result\"", YeShenService.GetScreenWord());
            XiaoYaoService.YshenORXiaoY = 0;
            XiaoYaoService.Run();
            // The installs went to YeShen only, so XiaoYao, once started, still lacks the app.
            Assert.NotEqual("OK", WeChatService.CheckWeChatApkInstall());
        }

        [Fact]
        public void Clearing_the_chat_data_logs_the_account_out()
        {
            Operations.ReadyXiaoYao();
            WeChatService.Login("wx001", "pass1");
            // wx001 is seeded with three friends.
            Assert.Equal(3, WeChatService.GetFriends().Count);
            WeChatService.ClearWeChatData();
            // Clearing the data logs the account out, and reading friends then throws instead of
            // returning an empty list.
            var error = Assert.Throws<InvalidOperationException>(() => WeChatService.GetFriends());
            Assert.Equal("not logged in", error.Message);
        }

        [Fact]
        public void The_three_exports_write_the_collected_friends()
        {
            FriendOperationService.lstFriendInfo.Clear();
            FriendOperationService.lstFriendInfo.Add(new WeChatService.WeChatFriendInfo { WeChat = "wx_a", NickName = "小明, \"明\"", Sex = SexType.Boy, Region = "北京", Activity = 3 });
            FriendOperationService.lstFriendInfo.Add(new WeChatService.WeChatFriendInfo { WeChat = "wx_b", NickName = "小红", Sex = SexType.Girl, Region = "上海", Activity = 9 });
            try
            {
                var csv = WeChatService.OutFriendInfoToExcel();
                Assert.StartsWith(PathService.ExportPath, csv);
                Assert.EndsWith(".csv", csv);
                // The CSV starts with a UTF-8 byte order mark.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(csv).Take(3));
                // Every field is quoted, and inner quotes are doubled, so the nickname's comma
                // stays inside one field. The txt export joins fields with two spaces and adds no
                // quoting.
                Assert.Equal(new[] { "微信号,昵称,性别,地区,活跃度", "\"wx_a\",\"小明, \"\"明\"\"\",\"Boy\",\"北京\",\"3\"", "\"wx_b\",\"小红\",\"Girl\",\"上海\",\"9\"" },
                    File.ReadAllLines(csv, Encoding.UTF8));
                Assert.Equal(new[] { "wx_a  小明, \"明\"  Boy  北京  3", "wx_b  小红  Girl  上海  9" }, File.ReadAllLines(WeChatService.OutFriendInfoToTxt(), Encoding.UTF8));
                Assert.Equal(new[] { "wx_a", "wx_b" }, File.ReadAllLines(WeChatService.OutWeChatToTxt(), Encoding.UTF8));
            }
            finally
            {
                // lstFriendInfo is static and is emptied even if an assertion fails.
                FriendOperationService.lstFriendInfo.Clear();
            }
        }

        [Fact]
        public void CheckBase_reports_a_stopped_emulator_and_then_a_ready_one()
        {
            var stopped = new List<string>();
            RuntimeCheck.CheckBase(stopped.Add);
            // A stopped emulator still yields seven report lines; the first names its path, and
            // none reports OK or a plugin result.
            Assert.Equal(7, stopped.Count);
            Assert.Equal("逍遥虚拟机路径:" + XiaoYaoService.GetPath(), stopped[0]);
            Assert.DoesNotContain(stopped, line => line.EndsWith(":OK") || line.Contains("\"result\""));

            Operations.ReadyXiaoYao();
            var ready = new List<string>();
            RuntimeCheck.CheckBase(ready.Add);
            Assert.Equal(new[] { "adb服务:OK", "微信:OK", "通讯插件:OK" }, ready.Skip(2).Take(3));
            Assert.Contains("127.0.0.1:21503", ready[5]);
            Assert.Contains("\"result\"", ready[6]);
        }
    }
}
