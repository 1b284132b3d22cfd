using System.Windows;
using Core.SettingService;

namespace WpfTemplate
{
    /// <summary>
    /// ReminderWindow.xaml 的交互逻辑: the choice between the two emulators, kept in
    /// Select_xuniji (0 XiaoYao, 1 YeShen).
    /// </summary>
    public partial class ReminderWindow : Window
    {
        public ReminderWindow()
        {
            InitializeComponent();
        }

        private void btn_XiaoYao_Click(object sender, RoutedEventArgs e)
        {
            SoftSetting.Setting.Select_xuniji = 0;
            Close();
        }

        private void btn_YeShen_Click(object sender, RoutedEventArgs e)
        {
            SoftSetting.Setting.Select_xuniji = 1;
            Close();
        }
    }
}
