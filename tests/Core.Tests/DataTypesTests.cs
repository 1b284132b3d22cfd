using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Core.AccountData;
using Core.SettingService;
using FuncLib.PublicService;
using ModelService;
using quaravel.WeChat.Core.Util.Outlog;
using Xunit;

namespace Core.Tests
{
    public class DataTypesTests
    {
        [Fact]
        public void GUIDstring_list_edits_find_by_text_and_by_guid()
        {
            var list = new List<GUIDstring> { (GUIDstring)@"C:\a.png", new GUIDstring("hi"), new GUIDstring("hi") };
            Assert.Contains((GUIDstring)@"C:\a.png", list);
            Assert.DoesNotContain((GUIDstring)@"C:\b.png", list);

            var second = list[2];
            list.Find(p => p.Guid == second.Guid).String = "yo";
            Assert.Equal(new[] { "hi", "yo" }, new[] { list[1].String, list[2].String });

            list.Remove(new GUIDstring("yo"));
            Assert.Equal(2, list.Count);
            Assert.DoesNotContain(second, list);
        }

        private static SoftSetting FreshLoad()
        {
            return (SoftSetting)typeof(SoftSetting).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void Settings_survive_save_and_a_fresh_load_and_default_without_a_file()
        {
            var setting = SoftSetting.Setting;
            var before = new { setting.SexMod, setting.Operation_AccountDelay, setting.Circle_MsgSelectMod };
            try
            {
                setting.SexMod = SexType.Girl;
                setting.Operation_AccountDelay = 7;
                setting.Circle_MsgSelectMod = EnumerationSelectMod.Random;
                SoftSetting.Save();
                var loaded = FreshLoad();
                Assert.Equal(SexType.Girl, loaded.SexMod);
                Assert.Equal(7, loaded.Operation_AccountDelay);
                Assert.Equal(EnumerationSelectMod.Random, loaded.Circle_MsgSelectMod);
                Assert.Equal(setting.XiaoYaoPath, loaded.XiaoYaoPath);

                File.Delete(SoftSetting.FilePath);
                Assert.Equal(SexType.None, FreshLoad().SexMod);
                Assert.Equal(@"C:\Program Files\Microvirt\MEmu", FreshLoad().XiaoYaoPath);
            }
            finally
            {
                setting.SexMod = before.SexMod;
                setting.Operation_AccountDelay = before.Operation_AccountDelay;
                setting.Circle_MsgSelectMod = before.Circle_MsgSelectMod;
                File.Delete(SoftSetting.FilePath);
            }
        }

        [Fact]
        public void Account_store_reads_id_and_password_and_passes_over_malformed_lines()
        {
            Directory.CreateDirectory(PathService.DataPath);
            File.Delete(AccountStore.FilePath);
            Assert.Empty(AccountStore.Load());
            File.WriteAllLines(AccountStore.FilePath, new[] { "wx001----pass1", "no separator", "", "wx002----p----2" });
            try
            {
                var accounts = AccountStore.Load();
                Assert.Equal(new[] { "wx001", "wx002" }, accounts.ConvertAll(a => a.ID));
                Assert.Equal(new[] { "pass1", "p----2" }, accounts.ConvertAll(a => a.Password));
            }
            finally
            {
                File.Delete(AccountStore.FilePath);
            }
        }

        [Fact]
        public void Work_log_appends_timed_lines_to_the_days_file()
        {
            var file = Path.Combine(PathService.WorkLogPath, DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            Outlog.OutWorkLog("第一行");
            Outlog.OutWorkLog("second");
            var lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d\d:\d\d:\d\d  第一行$", lines[0]);
            Assert.EndsWith("  second", lines[1]);
        }
    }
}
