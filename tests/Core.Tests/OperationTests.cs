/*
 * Tests each friend operation (Pick, Clear, ClearDelete, Edit) against a XiaoYao emulator that is
 * made ready before each test and seeded with two chat accounts. Operations brings up the
 * emulator, resets the static settings and lists that every operation reads, and loads an account
 * list with a bad login in the middle. RunToEnd then starts an operation and blocks until its
 * run-status event reports that it has stopped. Afterwards the tests read the device's wechat.json
 * back to see what the run changed. All of this shared state is static, so the tests rely on Stand
 * turning off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Core.AccountData;
using Core.AccountService;
using Core.FriendOperation;
using Core.SettingService;
using Core.WeChatServices;
using FuncLib.TemService;
using ModelService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Core.Tests
{
    /// <summary>The friend operations on a ready XiaoYao stand-in with two chat accounts.</summary>
    public class Operations : Stand
    {
        /// <summary>
        /// Seeds the device's chat data with no account logged in. Clear compares each friend's
        /// activity with the threshold, and ClearDelete removes the friends whose deleted_me is
        /// true: f2, f3 and g2.
        /// </summary>
        public const string WeChat = @"{""current"": null, ""accounts"": {
 ""wx001"": {""password"": ""pass1"", ""friends"": [
  {""wechat"": ""f1"", ""nickname"": ""一"", ""sex"": ""Boy"", ""region"": ""北京"", ""activity"": 1},
  {""wechat"": ""f2"", ""nickname"": ""二"", ""sex"": ""Girl"", ""region"": ""上海"", ""activity"": 5, ""deleted_me"": true},
  {""wechat"": ""f3"", ""nickname"": ""三"", ""sex"": ""Girl"", ""region"": ""广州"", ""activity"": 0, ""deleted_me"": true}]},
 ""wx002"": {""password"": ""pass2"", ""friends"": [
  {""wechat"": ""g1"", ""nickname"": ""甲"", ""sex"": ""Boy"", ""region"": ""深圳"", ""activity"": 2},
  {""wechat"": ""g2"", ""nickname"": ""乙"", ""sex"": ""Girl"", ""region"": ""杭州"", ""activity"": 8, ""deleted_me"": true}]}}}";

        /// <summary>XiaoYao running with the chat app and the plugin installed, opened and forwarded.</summary>
        public static void ReadyXiaoYao()
        {
            // Writes the account data before Run, into the device folder that Stand's Dispose has
            // just deleted.
            WriteWeChat("xiaoyao", WeChat);
            XiaoYaoService.Run();
            WeChatService.SetupWeChatApk();
            WeChatService.SetupGetScreenWordApp();
            XiaoYaoService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");
            // Forwards the plugin's screen-word port from the host so that the operations can read
            // the screen.
            XiaoYaoService.PortToProtResult(XiaoYaoService.AVScreenWord.ToString());
        }

        /// <summary>
        /// xUnit creates a new instance for every test, and Stand's constructor runs first, so each
        /// test starts from stopped, empty emulators and then gets this ready one.
        /// </summary>
        public Operations()
        {
            ReadyXiaoYao();
            // SoftSetting.Setting is a static object shared by all tests, so every field an
            // operation reads is reset here; otherwise a value changed by an earlier test would
            // carry over.
            var setting = SoftSetting.Setting;
            setting.Operation_LoginIsLoop = true;
            setting.Operation_AccountIsLoop = false;
            setting.Operation_AccountDelay = 0;
            setting.Operation_StartLocation = 0;
            setting.Operation_FriendActivity = 0;
            setting.SexMod = SexType.None;
            setting.Circle_MsgSelectMod = EnumerationSelectMod.Sequence;
            setting.Operation_Nick_Select = setting.Operation_Signature_Select = setting.Operation_HeadImg_Select = 0;
            // These lists are static in FriendOperationService and the tests fill them, so each
            // one is emptied here.
            foreach (var list in new[] { FriendOperationService.ClearDeleteMessageList, FriendOperationService.lstNick, FriendOperationService.lstSignature, FriendOperationService.lstHeaderImg })
            {
                list.Clear();
            }
            FriendOperationService.lstFriendInfo.Clear();
            FriendOperationService.AccountList.Clear();
            // Each line gives an ID and a password separated by four dashes.
            // "wx001----pass1".Split('-') yields wx001, three empty strings and pass1, so [0] is
            // the ID and Last() is the password. The account in the middle, wxbad, does not exist
            // in the seeded data.
            FriendOperationService.AccountList.AddRange(new[] { "wx001----pass1", "wxbad----nope", "wx002----pass2" }
                .Select(line => new AccountItem_Status(new AccountItem { ID = line.Split('-')[0], Password = line.Split('-').Last() })));
        }

        /// <summary>
        /// Blocks until the operation raises its status event with false, then checks that the
        /// shared isRun flag is also clear; the run fails if it has not ended within 30 seconds.
        /// </summary>
        protected static void RunToEnd(Action start, Action<Action<bool>> subscribe, Action<Action<bool>> unsubscribe)
        {
            using (var ended = new ManualResetEventSlim())
            {
                Action<bool> runStatusChange = running =>
                {
                    if (!running)
                    {
                        ended.Set();
                    }
                };
                // The handler is attached before start runs, so a run that stops at once still
                // sets the event and is not missed.
                subscribe(runStatusChange);
                try
                {
                    start();
                    Assert.True(ended.Wait(30000), "the run did not end");
                    Assert.False(FriendOperationService.isRun);
                }
                finally
                {
                    // The events are static, so the handler is removed even when an assertion
                    // fails; otherwise it would stay attached into later tests.
                    unsubscribe(runStatusChange);
                }
            }
        }

        protected static void Pick()
        {
            RunToEnd(FriendOperation_Pick.Start, h => FriendOperation_Pick.RunStatusChange += h, h => FriendOperation_Pick.RunStatusChange -= h);
        }

        protected static JObject Account(string id)
        {
            // Reads the file again on every call, so it shows whatever the operations last wrote
            // to the device.
            return (JObject)JObject.Parse(ReadWeChat("xiaoyao"))["accounts"][id];
        }

        protected static string[] Friends(string id)
        {
            return Account(id)["friends"].Select(f => (string)f["wechat"]).ToArray();
        }

        protected static AccountStatusEnum[] Statuses()
        {
            return FriendOperationService.AccountList.Select(a => a.Status).ToArray();
        }
    }

    public class OperationTests : Operations
    {
        [Fact]
        public void Pick_collects_the_chosen_sex_after_the_start_location_from_each_account()
        {
            // Removes wxbad. From index 1 on, the Girl friends are f2 and f3 in wx001 and g2 in
            // wx002, which gives three entries and three RefreshData raises.
            FriendOperationService.AccountList.RemoveAt(1);
            SoftSetting.Setting.Operation_StartLocation = 1;
            SoftSetting.Setting.SexMod = SexType.Girl;
            int refreshed = 0;
            Action refresh = () => refreshed++;
            FriendOperation_Pick.RefreshData += refresh;
            try
            {
                Pick();
            }
            finally
            {
                FriendOperation_Pick.RefreshData -= refresh;
            }
            Assert.Equal(new[] { "f2", "f3", "g2" }, FriendOperationService.lstFriendInfo.Select(f => f.WeChat));
            Assert.Equal("二", FriendOperationService.lstFriendInfo[0].NickName);
            Assert.Equal(3, refreshed);
            Assert.Equal(new[] { AccountStatusEnum.Complete, AccountStatusEnum.Complete }, Statuses());
        }

        [Fact]
        public void The_run_starts_at_ThisStart_and_a_wrong_password_fails_that_account_only()
        {
            // The run starts at the account marked ThisStart. wx001 stays NotRun, wxbad fails to
            // log in, and wx002 still completes with both g1 and g2, since SexMod is None and the
            // start location is 0.
            FriendOperationService.AccountList[1].Status = AccountStatusEnum.ThisStart;
            Pick();
            Assert.Equal(new[] { AccountStatusEnum.NotRun, AccountStatusEnum.LoginFail, AccountStatusEnum.Complete }, Statuses());
            Assert.Equal(new[] { "g1", "g2" }, FriendOperationService.lstFriendInfo.Select(f => f.WeChat));
        }

        [Fact]
        public void Clear_without_login_deletes_the_inactive_friends_of_the_logged_in_account()
        {
            // With looping over logins turned off, Clear works on whichever account is logged in
            // now, and the account list stays NotRun.
            SoftSetting.Setting.Operation_LoginIsLoop = false;
            SoftSetting.Setting.Operation_FriendActivity = 2;
            WeChatService.Login("wx002", "pass2");
            // A threshold of 2 removes nothing from wx002, whose friends have activity 2 and 8, so
            // a friend at exactly the threshold is kept.
            RunToEnd(FriendOperation_Clear.Start, h => FriendOperation_Clear.RunStatusChange += h, h => FriendOperation_Clear.RunStatusChange -= h);
            Assert.Equal(new[] { "g1", "g2" }, Friends("wx002"));

            WeChatService.Login("wx001", "pass1");
            // In wx001, f1 (activity 1) and f3 (activity 0) are below 2 and are deleted; f2
            // (activity 5) stays.
            RunToEnd(FriendOperation_Clear.Start, h => FriendOperation_Clear.RunStatusChange += h, h => FriendOperation_Clear.RunStatusChange -= h);
            Assert.Equal(new[] { "f2" }, Friends("wx001"));
            Assert.All(Statuses(), s => Assert.Equal(AccountStatusEnum.NotRun, s));
        }

        [Fact]
        public void ClearDelete_greets_in_order_and_deletes_only_who_deleted_the_account()
        {
            FriendOperationService.AccountList.RemoveRange(1, 2);
            FriendOperationService.ClearDeleteMessageList.AddRange(new[] { new GUIDstring("你好"), new GUIDstring("在吗") });
            RunToEnd(FriendOperation_ClearDelete.Start, h => FriendOperation_ClearDelete.RunStatusChange += h, h => FriendOperation_ClearDelete.RunStatusChange -= h);
            // In Sequence mode the messages are sent in turn and wrap around: first, second, then
            // the first again for f3. Every friend gets a greeting, but only f2 and f3, marked
            // deleted_me, are then removed.
            Assert.Equal(new[] { "f1 你好", "f2 在吗", "f3 你好" }, Account("wx001")["sent"].Select(m => m[0] + " " + m[1]));
            Assert.Equal(new[] { "f1" }, Friends("wx001"));
        }

        [Fact]
        public void Edit_gives_each_account_the_next_nick_signature_and_head_image_and_the_sex()
        {
            FriendOperationService.AccountList.RemoveAt(1);
            SoftSetting.Setting.SexMod = SexType.Girl;
            FriendOperationService.lstNick.AddRange(new[] { new GUIDstring("昵称一"), new GUIDstring("昵称二") });
            FriendOperationService.lstSignature.AddRange(new[] { new GUIDstring("签名一"), new GUIDstring("签名二") });
            foreach (var name in new[] { "a.png", "b.png" })
            {
                var file = Path.Combine(Path.GetTempPath(), name);
                // Each image file holds its own name and is created in the temp folder so that a
                // real file exists to push. The expected headimg keeps only the file name, under
                // /sdcard/Pictures.
                File.WriteAllText(file, name);
                FriendOperationService.lstHeaderImg.Add((GUIDstring)file);
            }
            var edit = new FriendOperation_Edit();
            // Pausing before Start holds the run at its first step, so after 1.5 seconds no
            // profile has been written yet.
            edit.Pause();
            edit.Start();
            Thread.Sleep(1500);
            Assert.Null(Account("wx001")["profile"]);
            // After Resume, each account gets the next item from each list in order: wx001 gets
            // the first nick, signature and image, and wx002 gets the second.
            RunToEnd(edit.Resume, h => edit.eRunStatusChange += h, h => edit.eRunStatusChange -= h);
            Assert.Equal(@"{""nick"":""昵称一"",""signature"":""签名一"",""headimg"":""/sdcard/Pictures/a.png"",""sex"":""Girl""}",
                Account("wx001")["profile"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(@"{""nick"":""昵称二"",""signature"":""签名二"",""headimg"":""/sdcard/Pictures/b.png"",""sex"":""Girl""}",
                Account("wx002")["profile"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void Pause_holds_the_loop_until_Resume_and_Stop_ends_a_looping_run()
        {
            FriendOperation_Pick.Pause();
            FriendOperation_Pick.Start();
            Thread.Sleep(1500);
            Assert.True(FriendOperationService.isRun);
            // While paused the run is still alive, yet no account has been touched.
            Assert.Equal(new[] { AccountStatusEnum.NotRun, AccountStatusEnum.NotRun, AccountStatusEnum.NotRun }, Statuses());
            RunToEnd(FriendOperation_Pick.Resume, h => FriendOperation_Pick.RunStatusChange += h, h => FriendOperation_Pick.RunStatusChange -= h);
            // Five friends: three from wx001 and two from wx002, since wxbad fails its login.
            Assert.Equal(5, FriendOperationService.lstFriendInfo.Count);
            Assert.False(FriendOperationService.IsPause);

            // With account looping on, the run starts over after the last account and would not
            // end by itself. Waiting for six entries, one more than a full pass, proves it went
            // around again, and Stop must then end it within RunToEnd's 30 seconds.
            SoftSetting.Setting.Operation_AccountIsLoop = true;
            FriendOperationService.lstFriendInfo.Clear();
            RunToEnd(() =>
            {
                FriendOperation_Pick.Start();
                while (FriendOperationService.lstFriendInfo.Count < 6)
                {
                    Thread.Sleep(50);
                }
                FriendOperation_Pick.Stop();
            }, h => FriendOperation_Pick.RunStatusChange += h, h => FriendOperation_Pick.RunStatusChange -= h);
        }
    }
}
