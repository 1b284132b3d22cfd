using System.Windows;

namespace UI
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑: one tab for each page.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
