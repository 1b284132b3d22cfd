using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Core.WeChatServices;
using FuncLib.PublicService;
using FuncLib.TemService;
using FuncLib.XiaoYaoServices;
using Xunit;

namespace Core.Tests
{
    public class EmulatorTests : Stand
    {
        private const string XiaoYaoLauncher = "com.android.launcher3.Launcher";
        private const string YeShenLauncher = "com.vphone.launcher.Launcher";

        [Fact]
        public void XiaoYao_runs_binds_shows_its_launcher_and_stops_with_log_lines()
        {
            var lines = new List<string>();
            XiaoYaoService.eoutLog += lines.Add;
            try
            {
                Assert.False(XiaoYaoService.SetBinding());
                XiaoYaoService.Run();
                Assert.True(XiaoYaoService.SetBinding());
                Assert.True(XiaoYaoService.Binding());
                Assert.True(XiaoYaoService.CheckCurentPageName(XiaoYaoLauncher));
                XiaoYaoService.Stop();
                Assert.False(XiaoYaoService.Binding());
                Assert.Equal(2, lines.Count);
            }
            finally
            {
                XiaoYaoService.eoutLog -= lines.Add;
            }
        }

        [Fact]
        public void YeShen_SetStyle_launches_it_at_540x960_and_stopyeshen_stops_it()
        {
            Assert.NotEqual("OK", YeShenService.ConectSucess());
            Assert.False(XiaoYaoService.IsNeedtoSetScreenYeshen("Nox"));
            YeShenService.SetStyle();
            Assert.True(YeShenService.CheckCurentPageName(YeShenLauncher));
            Assert.Equal("OK", YeShenService.ConectSucess());
            Assert.True(YeShenService.Binding());
            Assert.True(XiaoYaoService.IsNeedtoSetScreenYeshen("Nox"));
            YeShenService.stopyeshen();
            Assert.False(YeShenService.IsConectSucess());
        }

        [Fact]
        public void XiaoYao_wrong_resolution_is_found_and_set()
        {
            Assert.False(XiaoYaoService.IsNeedtoSetScreen("MEmu"));
            XiaoYaoService.SetResolution("MEmu");
            Assert.True(XiaoYaoService.IsNeedtoSetScreen("MEmu"));
        }

        [Fact]
        public void CheckAdbDevices_is_not_OK_while_stopped_and_OK_after_the_restart_with_the_emulator()
        {
            Assert.StartsWith("List of devices attached", XiaoYaoService.CheckAdbDevices());
            XiaoYaoService.RestartAdvService();
            Assert.NotEqual("OK", XiaoYaoService.CheckAdbDevices());
            XiaoYaoService.RestartAdvService(true);
            Assert.Equal("OK", XiaoYaoService.CheckAdbDevices());
        }

        [Fact]
        public void A_package_is_installed_its_version_read_and_uninstalled()
        {
            XiaoYaoService.Run();
            Assert.Equal("", XiaoYaoService.GetAppInfo("com.rwx.apphelp"));
            WeChatService.SetupGetScreenWordApp();
            Assert.Equal("8", XiaoYaoService.GetAppInfo("com.rwx.apphelp"));
            Assert.True(XiaoYaoService.UninstallAPK("com.rwx.apphelp"));
            Assert.Equal("", XiaoYaoService.GetAppInfo("com.rwx.apphelp"));
            Assert.False(XiaoYaoService.UninstallAPK("com.rwx.apphelp"));
        }

        [Fact]
        public void Pictures_folder_is_found_and_deleted()
        {
            XiaoYaoService.Run();
            Assert.True(XiaoYaoService.ExistFolder("/sdcard/Pictures/"));
            XiaoYaoService.DeleteFolder("/sdcard/Pictures/");
            Assert.False(XiaoYaoService.ExistFolder("/sdcard/Pictures/"));
        }

        [Fact]
        public void ClearNumberList_empties_the_address_book()
        {
            XiaoYaoService.Run();
            var state = Path.Combine(DeviceFolder("xiaoyao"), "state.json");
            File.WriteAllText(state, File.ReadAllText(state).Replace("\"contacts\": []", "\"contacts\": [\"10086\"]"));
            Assert.Contains("10086", File.ReadAllText(state));
            XiaoYaoService.ClearNumberList();
            Assert.DoesNotContain("10086", File.ReadAllText(state));
        }

        [Fact]
        public void StartStopmenuProcess_brings_a_stopped_XiaoYao_back_bound()
        {
            XiaoYaoService.Run();
            XiaoYaoService.Stop();
            XiaoYaoService.StartStopmenuProcess();
            Assert.True(XiaoYaoService.Binding());
        }

        [Fact]
        public void Input_method_is_set_twice_and_the_first_one_put_back()
        {
            XiaoYaoService.Run();
            var device = XiaoYaoService.Device;
            var original = device.Shell("settings get secure default_input_method").Trim();
            XiaoYaoService.SetInputMothed();
            XiaoYaoService.SetInputMothed();
            Assert.Equal(EmulatorAdb.PluginInputMethod, device.Shell("settings get secure default_input_method").Trim());
            XiaoYaoService.SetInputMothedYUan();
            Assert.Equal(original, device.Shell("settings get secure default_input_method").Trim());
        }

        [Fact]
        public void Port_check_names_the_device_and_the_screen_word_answers_once_the_plugin_is_opened()
        {
            XiaoYaoService.Run();
            Assert.Contains("127.0.0.1:" + XiaoYaoService.AdvPort, XiaoYaoService.PortToProtResult(XiaoYaoService.AVScreenWord.ToString()));
            Assert.DoesNotContain("result", XiaoYaoService.GetScreenWord());
            WeChatService.SetupGetScreenWordApp();
            Assert.DoesNotContain("result", XiaoYaoService.GetScreenWord());
            XiaoYaoService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");
            Assert.Contains("\"result\"", XiaoYaoService.GetScreenWord());
        }

        [Fact]
        public void Current_device_members_follow_YshenORXiaoY()
        {
            YeShenService.SetStyle();
            XiaoYaoService.YshenORXiaoY = 1;
            Assert.True(XiaoYaoService.CheckCurentPageName(YeShenLauncher));
            Assert.Equal("OK", XiaoYaoService.CheckAdbDevices());
            XiaoYaoService.OpenPage("com.android.settings/com.android.settings.Settings");
            Assert.True(YeShenService.CheckCurentPageName("com.android.settings.Settings"));
            XiaoYaoService.Keyevent(Keys.KEYCODE_BACK, 0);
            Assert.True(YeShenService.CheckCurentPageName(YeShenLauncher));
            XiaoYaoService.YshenORXiaoY = 0;
            Assert.NotEqual("OK", XiaoYaoService.CheckAdbDevices());
            Assert.False(XiaoYaoService.CheckCurentPageName(YeShenLauncher));
        }

        [Fact]
        public void FindPic_finds_the_centre_of_an_image_in_the_screenshot_and_nothing_without_its_file()
        {
            XiaoYaoService.Run();
            using (var screen = new Bitmap(540, 960))
            using (var button = new Bitmap(20, 10))
            {
                using (var g = Graphics.FromImage(screen))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Red, 100, 200, 20, 10);
                    g.FillRectangle(Brushes.Blue, 110, 200, 10, 10);
                }
                using (var g = Graphics.FromImage(button))
                {
                    g.FillRectangle(Brushes.Red, 0, 0, 10, 10);
                    g.FillRectangle(Brushes.Blue, 10, 0, 10, 10);
                }
                screen.Save(Path.Combine(DeviceFolder("xiaoyao"), "screen.png"), ImageFormat.Png);
                Directory.CreateDirectory(PathService.ImagesPath);
                button.Save(Path.Combine(PathService.ImagesPath, "test_button.png"), ImageFormat.Png);
            }
            Assert.Equal(540, XiaoYaoService.Screenshot().Width);
            Assert.Equal(new[] { new Point(110, 205) }, XiaoYaoService.FindPic("test_button.png"));
            Assert.Empty(XiaoYaoService.FindPic("missing.png"));
        }
    }
}
