using System;
using System.Collections.Generic;
using Core.AccountService;
using Core.baseFunService;
using Core.SettingService;
using Core.WeChatServices;
using ModelService;

namespace Core.FriendOperation
{
    /// <summary>The lists and run flags that the friend page and the operations share.</summary>
    public static class FriendOperationService
    {
        public static List<AccountItem_Status> AccountList = new List<AccountItem_Status>();
        public static List<GUIDstring> ClearDeleteMessageList = new List<GUIDstring>();
        public static List<GUIDstring> lstNick = new List<GUIDstring>();
        public static List<GUIDstring> lstSignature = new List<GUIDstring>();
        public static List<GUIDstring> lstHeaderImg = new List<GUIDstring>();
        public static List<WeChatService.WeChatFriendInfo> lstFriendInfo = new List<WeChatService.WeChatFriendInfo>();
        public static volatile bool isRun;
        public static volatile bool IsPause;
    }

    /// <summary>Collects the friends of the chosen sex into lstFriendInfo.</summary>
    public static class FriendOperation_Pick
    {
        public static event Action<string> Outlog;
        public static event Action<bool> RunStatusChange;
        public static event Action RefreshData;
        private static readonly AccountLoop loop = new AccountLoop(Work, text => Outlog?.Invoke(text), run => RunStatusChange?.Invoke(run));

        public static void Start() { loop.Start(); }
        public static void Stop() { loop.Stop(); }
        public static void Pause() { loop.Pause(); }
        public static void Resume() { loop.Resume(); }

        private static void Work(AccountLoop loop)
        {
            loop.WalkFriends(friend =>
            {
                if (SoftSetting.Setting.SexMod == SexType.None || friend.Sex == SoftSetting.Setting.SexMod)
                {
                    FriendOperationService.lstFriendInfo.Add(friend);
                    loop.Log("采集好友:" + friend.WeChat);
                    RefreshData?.Invoke();
                }
            });
        }
    }

    /// <summary>Deletes the friends whose activity is under Operation_FriendActivity.</summary>
    public static class FriendOperation_Clear
    {
        public static event Action<string> Outlog;
        public static event Action<bool> RunStatusChange;
        private static readonly AccountLoop loop = new AccountLoop(Work, text => Outlog?.Invoke(text), run => RunStatusChange?.Invoke(run));

        public static void Start() { loop.Start(); }
        public static void Stop() { loop.Stop(); }
        public static void Pause() { loop.Pause(); }
        public static void Resume() { loop.Resume(); }

        private static void Work(AccountLoop loop)
        {
            loop.WalkFriends(friend =>
            {
                if (friend.Activity < SoftSetting.Setting.Operation_FriendActivity)
                {
                    WeChatService.DeleteFriend(friend.WeChat);
                    loop.Log("删除僵尸粉:" + friend.WeChat);
                }
            });
        }
    }

    /// <summary>Greets every friend and deletes those who have deleted this account.</summary>
    public static class FriendOperation_ClearDelete
    {
        public static event Action<string> Outlog;
        public static event Action<bool> RunStatusChange;
        private static readonly AccountLoop loop = new AccountLoop(Work, text => Outlog?.Invoke(text), run => RunStatusChange?.Invoke(run));

        public static void Start() { loop.Start(); }
        public static void Stop() { loop.Stop(); }
        public static void Pause() { loop.Pause(); }
        public static void Resume() { loop.Resume(); }

        private static void Work(AccountLoop loop)
        {
            loop.WalkFriends(friend =>
            {
                var greeting = loop.Next(FriendOperationService.ClearDeleteMessageList, (int)SoftSetting.Setting.Circle_MsgSelectMod);
                if (WeChatService.SendMessage(friend.WeChat, greeting.String))
                {
                    WeChatService.DeleteFriend(friend.WeChat);
                    loop.Log("删除被删好友:" + friend.WeChat);
                }
            });
        }
    }

    /// <summary>Gives each account the next nick, signature and head image, and the sex.</summary>
    public class FriendOperation_Edit
    {
        public event Action<string> eOutlog;
        public event Action<bool> eRunStatusChange;
        private readonly AccountLoop loop;

        public FriendOperation_Edit()
        {
            loop = new AccountLoop(Work, text => eOutlog?.Invoke(text), run => eRunStatusChange?.Invoke(run));
        }

        public void Start() { loop.Start(); }
        public void Stop() { loop.Stop(); }
        public void Pause() { loop.Pause(); }
        public void Resume() { loop.Resume(); }

        private static void Work(AccountLoop loop)
        {
            var nick = loop.Next(FriendOperationService.lstNick, SoftSetting.Setting.Operation_Nick_Select);
            if (nick != null)
            {
                WeChatService.SetNick(nick.String);
                loop.Log("昵称:" + nick.String);
            }
            var signature = loop.Next(FriendOperationService.lstSignature, SoftSetting.Setting.Operation_Signature_Select);
            if (signature != null && loop.Step())
            {
                WeChatService.SetSignature(signature.String);
                loop.Log("个性签名:" + signature.String);
            }
            var headImg = loop.Next(FriendOperationService.lstHeaderImg, SoftSetting.Setting.Operation_HeadImg_Select);
            if (headImg != null && loop.Step())
            {
                WeChatService.SetHeadImg(headImg.String);
                loop.Log("头像:" + headImg.String);
            }
            if (SoftSetting.Setting.SexMod != SexType.None && loop.Step())
            {
                WeChatService.SetSex(SoftSetting.Setting.SexMod);
                loop.Log("性别:" + SoftSetting.Setting.SexMod);
            }
        }
    }
}
