using System.Linq;
using System.Windows;
using Core.AccountData;

namespace WpfTemplate
{
    /// <summary>
    /// SelectAccountsWindows.xaml 的交互逻辑: lists the account store for a multiple choice.
    /// </summary>
    public partial class SelectAccountsWindows : Window
    {
        public SelectAccountsWindows()
        {
            InitializeComponent();
            lv_Accounts.ItemsSource = AccountStore.Load();
        }

        /// <summary>True, with the selected accounts, when the import button closed the window.</summary>
        public bool? ShowDialog(out AccountItem[] accounts)
        {
            var result = ShowDialog();
            accounts = lv_Accounts.SelectedItems.Cast<AccountItem>().ToArray();
            return result;
        }

        private void btn_Import_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
