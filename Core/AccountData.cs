using System.Collections.Generic;
using System.IO;
using System.Text;
using FuncLib.PublicService;

namespace Core.AccountData
{
    public class AccountItem
    {
        public string ID { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The account store, Data\Accounts.txt: one ID----Password a line. A line without the
    /// separator is passed over, and no file means no accounts.
    /// </summary>
    public static class AccountStore
    {
        public static string FilePath
        {
            get { return Path.Combine(PathService.DataPath, "Accounts.txt"); }
        }

        public static List<AccountItem> Load()
        {
            var accounts = new List<AccountItem>();
            if (!File.Exists(FilePath))
            {
                return accounts;
            }
            foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                var parts = line.Trim().Split(new[] { "----" }, 2, System.StringSplitOptions.None);
                if (parts.Length == 2 && parts[0] != "")
                {
                    accounts.Add(new AccountItem { ID = parts[0], Password = parts[1] });
                }
            }
            return accounts;
        }
    }
}

namespace Core.AccountService
{
    using Core.AccountData;

    public enum AccountStatusEnum { NotRun, ThisStart, Running, Complete, LoginFail }

    /// <summary>
    /// An account of the friend page's list with the state of the current run.
    /// </summary>
    public class AccountItem_Status : AccountItem
    {
        public AccountStatusEnum Status { get; set; } = AccountStatusEnum.NotRun;

        public AccountItem_Status(AccountItem item)
        {
            ID = item.ID;
            Password = item.Password;
        }
    }
}
