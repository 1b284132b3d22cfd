using System.Windows;
using Core.SettingService;

namespace UI
{
    /// <summary>
    /// App.xaml 的交互逻辑: opens MainWindow and saves the settings on exit.
    /// </summary>
    public partial class App : Application
    {
        private void App_Exit(object sender, ExitEventArgs e)
        {
            SoftSetting.Save();
        }
    }
}
