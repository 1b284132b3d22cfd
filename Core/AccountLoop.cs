using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.AccountService;
using Core.FriendOperation;
using Core.SettingService;
using Core.WeChatServices;

namespace Core.baseFunService
{
    /// <summary>
    /// The account loop that the four friend operations share. It runs on a background thread:
    /// with Operation_LoginIsLoop it logs each account of AccountList in, from the ThisStart
    /// account (else the first NotRun one), does the operation's work for it and waits
    /// Operation_AccountDelay seconds before the next, starting over with Operation_AccountIsLoop
    /// until stopped; without it, it works once on the account already logged in.
    /// </summary>
    public class AccountLoop
    {
        private static readonly Random random = new Random();
        private readonly Action<AccountLoop> work;
        private readonly Action<string> log;
        private readonly Action<bool> runStatusChange;
        /// <summary>How far each list has been taken in order in this run.</summary>
        private readonly Dictionary<object, int> positions = new Dictionary<object, int>();
        private volatile bool stopped;

        public AccountLoop(Action<AccountLoop> work, Action<string> log, Action<bool> runStatusChange)
        {
            this.work = work;
            this.log = log;
            this.runStatusChange = runStatusChange;
        }

        public void Start()
        {
            if (FriendOperationService.isRun)
            {
                return;
            }
            FriendOperationService.isRun = true;
            stopped = false;
            positions.Clear();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stopped = true;
        }

        public void Pause()
        {
            FriendOperationService.IsPause = true;
        }

        public void Resume()
        {
            FriendOperationService.IsPause = false;
        }

        public void Log(string text)
        {
            log(text);
        }

        /// <summary>Waits while paused; false once the run is stopped.</summary>
        public bool Step()
        {
            while (FriendOperationService.IsPause && !stopped)
            {
                Thread.Sleep(100);
            }
            return !stopped;
        }

        /// <summary>
        /// Does the work for each of the logged-in account's friends after the first
        /// Operation_StartLocation, waiting while paused and leaving once stopped.
        /// </summary>
        public void WalkFriends(Action<WeChatService.WeChatFriendInfo> friendWork)
        {
            foreach (var friend in WeChatService.GetFriends().Skip(SoftSetting.Setting.Operation_StartLocation))
            {
                if (!Step())
                {
                    return;
                }
                friendWork(friend);
            }
        }

        /// <summary>
        /// The next item of the list, in order (mode 0) or at random (mode 1); null when the list
        /// is empty.
        /// </summary>
        public T Next<T>(List<T> list, int mode) where T : class
        {
            if (list.Count == 0)
            {
                return null;
            }
            if (mode == 1)
            {
                return list[random.Next(list.Count)];
            }
            int position;
            positions.TryGetValue(list, out position);
            positions[list] = position + 1;
            return list[position % list.Count];
        }

        private bool Wait(int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end && Step())
            {
                Thread.Sleep(100);
            }
            return Step();
        }

        private void Run()
        {
            runStatusChange(true);
            try
            {
                if (!SoftSetting.Setting.Operation_LoginIsLoop)
                {
                    work(this);
                    return;
                }
                var accounts = FriendOperationService.AccountList;
                bool first = true;
                do
                {
                    int start = accounts.FindIndex(a => a.Status == AccountStatusEnum.ThisStart);
                    if (start < 0)
                    {
                        start = accounts.FindIndex(a => a.Status == AccountStatusEnum.NotRun);
                    }
                    for (int i = start < 0 ? accounts.Count : start; i < accounts.Count; i++)
                    {
                        if (!first && !Wait(SoftSetting.Setting.Operation_AccountDelay) || !Step())
                        {
                            return;
                        }
                        first = false;
                        var account = accounts[i];
                        Log("正在登录账号:" + account.ID);
                        try
                        {
                            WeChatService.Login(account.ID, account.Password);
                        }
                        catch (InvalidOperationException ex)
                        {
                            account.Status = AccountStatusEnum.LoginFail;
                            Log("账号登录失败:" + account.ID + " " + ex.Message);
                            continue;
                        }
                        account.Status = AccountStatusEnum.Running;
                        work(this);
                        // A stopped account is the start of the next run.
                        account.Status = stopped ? AccountStatusEnum.ThisStart : AccountStatusEnum.Complete;
                    }
                    if (SoftSetting.Setting.Operation_AccountIsLoop)
                    {
                        accounts.ForEach(a => a.Status = AccountStatusEnum.NotRun);
                    }
                } while (SoftSetting.Setting.Operation_AccountIsLoop && accounts.Count > 0 && Step());
            }
            catch (Exception ex)
            {
                Log("运行出错:" + ex.Message);
            }
            finally
            {
                FriendOperationService.isRun = false;
                FriendOperationService.IsPause = false;
                Log("运行结束");
                runStatusChange(false);
            }
        }
    }
}
