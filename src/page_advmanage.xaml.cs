/*
 * Sets up and drives one of two Android emulator back ends, XiaoYaoService or YeShenService: it
 * starts, restarts and stops the emulator, then runs a long initialization that checks the screen
 * resolution, the debug bridge, the chat app, the helper plugin and the input method. Which back
 * end is used is kept in XiaoYaoService.YshenORXiaoY and SoftSetting.Setting.Select_xuniji, where
 * 0 leads to the XiaoYaoService path and 1 to the YeShenService path, and the handlers write both
 * before starting any work. Long work runs on STA threads started from the click handlers, and
 * every step reports through OutLog, which hops to the dispatcher thread and appends a timestamped
 * line to the list box. Boolean flags are cleared when a job starts and set again when it ends,
 * and RefImg or RefImgyeshen put a fresh emulator screenshot into the image beside the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.ComponentModel;
using quaravel.WeChat.Core.Util;
using System.Drawing;
using Core.SettingService;
using FuncLib.XiaoYaoServices;

namespace UI.Pages
{
    /// <summary>
    /// Page_AdvManage.xaml 的交互逻辑
    /// </summary>
    public partial class Page_AdvManage : System.Windows.Controls.Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by chushihua and yeshenchushihua, and each of them replaces it with a new thread.
        /// chushihuaxiaoyao switches its own thread's IsBackground at its end, not this field's.
        /// </summary>
        private Thread chushihuaServer;
        /// <summary>
        /// Thread running anzhuanweixin. It is created only while WeixinSetup is true, and
        /// anzhuanweixin switches its IsBackground when it finishes.
        /// </summary>
        private Thread weixinhuaServer;
        /// <summary>
        /// Thread running starxuniji. Adv_Start creates it, and starxuniji touches this same field
        /// when it finishes.
        /// </summary>
        private Thread StartServer;
        /// <summary>
        /// Holds the thread that runs YeShenService.SetStyle when yeshenDetectionAV finds the
        /// emulator not connected; it runs beside the polling loop that waits for the launcher.
        /// </summary>
        private Thread chushihuayeshenServer;
        private Boolean ischushihua = true;
        /// <summary>
        /// Guard for the start, restart and stop handlers. Each handler clears it on entry and sets
        /// it again before returning, and ignores the click if it is already false.
        /// </summary>
        private Boolean isStartserver = true;
        private Boolean isStop = true;
        /// <summary>
        /// True while no chat-app install thread is running. The setup button sets it to false
        /// before starting anzhuanweixin, and anzhuanweixin sets it back to true after the install
        /// check.
        /// </summary>
        private Boolean WeixinSetup = true;
        /// <summary>
        /// Cleared by Adv_Start before it starts starxuniji, and set back to true by starxuniji or
        /// staryeshen. While it is false, Adv_Start starts no second start thread.
        /// </summary>
        private Boolean qidongSetup = true;
        private int yesxyao=1;
        public Page_AdvManage()
        {
            InitializeComponent();
            // Subscribes to a static event, so log messages raised inside XiaoYaoService go into
            // this page's list box through the same dispatcher hop as local messages.
            FuncLib.TemService.XiaoYaoService.eoutLog += OutLog;
            SoftSetting.Setting.WindowSreenStyle = true;

            //广告服务启动
            btn_Start_rwxAppService.Click += delegate (Object sender, RoutedEventArgs e)
            {
                // The environment-check button has no Click in the markup and is wired here
                // instead. Each click starts its own background STA thread running
                // starserverthread.
                Thread thread = new Thread(starserverthread);
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);//解决吸附位置不正确问题
                thread.Start();
            };
        }
        private void starserverthread()
        {
            // Passes OutLog as the callback, so the check can report from this worker thread;
            // OutLog moves each line to the UI thread.
            Core.WeChatServices.RuntimeCheck.CheckBase(OutLog);
        }
        #region 启动基础服务（开启虚拟机、启动通讯服务）
        /// <summary>
        /// Looks for one of several stop-button images on the XiaoYaoService screen, in the order
        /// Stop, Stop3, Stop0, Stop2. At the first image found it touches the fixed point 380,55
        /// and then touches the first point of a confirm image. Only the first stop image that is
        /// found gets this treatment; the others are not tried after it.
        /// </summary>
        private void GetServer(List<System.Drawing.Point> lp)
        {
            // The list passed in is replaced here, so the caller's points are never read; every
            // decision below rests on fresh FindPic results.
            lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Stop.png");
            if (lp.Count > 0)
            {
                // The found stop image itself is not touched; the tap goes to the fixed point
                // 380,55, and only the confirm image is tapped where it was found.
                FuncLib.TemService.XiaoYaoService.Touch(380, 55, 600);
                lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok.png");
                if (lp.Count > 0)
                {
                    FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                    return;
                }
            }
            else
            {
                // Reached only when the first stop image is missing. From here on, a missing Ok
                // image is followed by a second try with Ok1 before the branch gives up.
                lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Stop3.png");
                if (lp.Count > 0)
                {
                    FuncLib.TemService.XiaoYaoService.Touch(380, 55, 600);
                    lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                        return;
                    }
                    lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok1.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                        return;
                    }
                }
                else
                {
                    lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Stop0.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.XiaoYaoService.Touch(380, 55, 600);
                        lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                            return;
                        }
                        lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok1.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                            return;
                        }
                    }
                    else {
                        // Last fallback. It differs only in passing 500 instead of 600 as the
                        // third Touch argument.
                        lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Stop2.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.XiaoYaoService.Touch(380, 55, 500);
                            lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok.png");
                            if (lp.Count > 0)
                            {

                                FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                                return;
                            }
                            lp = FuncLib.TemService.XiaoYaoService.FindPic("Operation_btn_HookService_Ok1.png");
                            if (lp.Count > 0)
                            {

                                FuncLib.TemService.XiaoYaoService.Touch(lp[0], 500);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks an emulator from which install paths exist and which emulator is already running,
        /// records the choice, and hands off. For example, if only the XiaoYaoService path is
        /// non-empty, it sets YshenORXiaoY and Select_xuniji to 0 and calls Adv_Start. If only the
        /// YeShenService path exists, it sets both to 1 and calls yeshenchushihua.
        /// </summary>
        private void btn_Adv_Start_Click(object sender, RoutedEventArgs e)
        {
            if (isStartserver)
            {
                isStartserver = false;
                // Both emulators are installed. Whether each one is bound or connected decides the
                // branch, and a modal dialog is shown only when both are running or neither is.
                if (FuncLib.TemService.XiaoYaoService.GetPath() != "" && FuncLib.TemService.YeShenService.GetPath() != "")
                {
                    // Binding() is evaluated first; because && short-circuits, IsConectSucess()
                    // runs only when the XiaoYaoService side is bound.
                    if (FuncLib.TemService.XiaoYaoService.Binding() && FuncLib.TemService.YeShenService.IsConectSucess())
                    {
                        var notice2 = new WpfTemplate.ReminderWindow();
                        notice2.ShowDialog();
                        // ShowDialog blocks until the reminder window closes, and Select_xuniji is
                        // read only after that. Values other than 0 and 1 match no branch, and
                        // nothing starts.
                        if (SoftSetting.Setting.Select_xuniji == 1)
                        {
                            FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                            // Moving to the YeShenService path: the XiaoYaoService emulator is
                            // stopped, its processes are killed and the code waits 1 s before
                            // touching the other emulator.
                            FuncLib.TemService.XiaoYaoService.Stop();
                            
                            FuncLib.TemService.XiaoYaoService.KillProcess();
                            Thread.Sleep(1000);
                            
                            SoftSetting.Setting.Select_xuniji = 1;
                            if (FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
                            {
                                // This KillProcess is the static method of this class, which ends
                                // every process named adb or tadb. When YeShenService already
                                // reports OK, the code also waits 4 s before starting
                                // yeshenchushihua; otherwise it starts right away.
                                KillProcess();
                                Thread.Sleep(4000);
                                yeshenchushihua();
                            }
                            else
                            {
                                KillProcess();
                                yeshenchushihua();
                            }
                        }
                        else if (SoftSetting.Setting.Select_xuniji == 0)
                        {
                            FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                            SoftSetting.Setting.Select_xuniji = 0;
                            if (FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
                            {
                                // Moving to the XiaoYaoService path: a connected YeShenService
                                // emulator is stopped first, then Adv_Start runs.
                                FuncLib.TemService.YeShenService.stopyeshen();
                            }
                            Adv_Start();
                        }
                    }
                    else if (FuncLib.TemService.XiaoYaoService.Binding())
                    {
                        // Only the XiaoYaoService emulator is bound, so it is chosen without
                        // asking.
                        SoftSetting.Setting.Select_xuniji = 0;
                        FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                        Adv_Start();
                    }
                    else if (FuncLib.TemService.YeShenService.IsConectSucess())
                    {
                        // Only the YeShenService emulator is connected, so it is chosen without
                        // asking. Select_xuniji is written after yeshenchushihua, which only
                        // starts a thread and returns.
                        FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                        
                        yeshenchushihua();
                        SoftSetting.Setting.Select_xuniji = 1;
                    }
                    else
                    {
                        // Neither emulator is running. The dialog is shown again and Select_xuniji
                        // decides which one to start, stopping the other one first.
                        var notice2 = new WpfTemplate.ReminderWindow();
                        notice2.ShowDialog();
                        if (SoftSetting.Setting.Select_xuniji == 1)
                        {
                            SoftSetting.Setting.Select_xuniji = 1;
                            FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                            FuncLib.TemService.XiaoYaoService.Stop();
                            yeshenchushihua();
                        }
                        else if (SoftSetting.Setting.Select_xuniji == 0)
                        {
                            SoftSetting.Setting.Select_xuniji = 0;
                            FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                            FuncLib.TemService.YeShenService.stopyeshen();
                            Adv_Start();
                        }
                    }
                }
                else if (FuncLib.TemService.XiaoYaoService.GetPath() != "")
                {
                    // Only the XiaoYaoService path exists.
                    FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                    SoftSetting.Setting.Select_xuniji = 0;
                    Adv_Start();
                }
                else if (FuncLib.TemService.YeShenService.GetPath() != "")
                {
                    FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                    SoftSetting.Setting.Select_xuniji = 1;

                    // Both outcomes of this check call yeshenchushihua, so the connection state
                    // does not change what happens here.
                    if (FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
                    {
                        yeshenchushihua();
                    }
                    else
                    {
                        yeshenchushihua();
                    }
                }
                // The flag is reset here, once the call returns. Adv_Start and yeshenchushihua
                // only start threads, so it becomes true again while initialization is still
                // running on those threads.
                isStartserver = true;
            }
        }

        /// <summary>
        /// Starts the XiaoYaoService emulator on a background STA thread running starxuniji. If the
        /// emulator is not installed, it asks whether to open the installer page and returns
        /// without starting anything.
        /// </summary>
        private void Adv_Start()
        {
            try
            {
                if (FuncLib.TemService.XiaoYaoService.GetPath() == "")
                {
                    if (MsgBox.Show(MsgBoxType.YesNo, null, "检测到您尚未安装逍遥安卓虚拟机，是否现在安装虚拟机。") == System.Windows.MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Process.Start with a URL opens it through the shell. Any exception
                            // from it is caught and ignored, and the method returns either way.
                            Process.Start("http://download.example/emulator-setup");
                        }
                        catch
                        {

                        }
                    }
                    return;
                }

                // Only one start thread at a time. A call made while qidongSetup is false starts
                // nothing and returns at once.
                if (qidongSetup)
                {
                    qidongSetup = false;
                    StartServer = new Thread(starxuniji);
                    StartServer.IsBackground = true;//后台线程
                    StartServer.SetApartmentState(ApartmentState.STA);
                    StartServer.Start();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Runs the emulator and waits for its desktop. A successful SetBinding means the emulator
        /// is already up, so nothing is run and the flag is simply reset.
        /// </summary>
        private void starxuniji()
        {
            try
            {
                if (!FuncLib.TemService.XiaoYaoService.SetBinding())
                {
                    FuncLib.TemService.XiaoYaoService.Run();
                    var dt0 = System.DateTime.Now;

                    // Each pass binds again, waits 1 s and checks whether the launcher page is in
                    // front. The loop ends on the launcher page or after 120 s, that is after
                    // about 120 passes, and both ways lead to the same screenshot and log lines.
                    while (true)
                    {
                        if ((System.DateTime.Now - dt0).TotalSeconds > 120)
                        {
                            break;
                        }
                        FuncLib.TemService.XiaoYaoService.SetBinding();
                        Thread.Sleep(1000);
                        if (FuncLib.TemService.XiaoYaoService.CheckCurentPageName("com.android.launcher3.Launcher"))
                        {
                            break;
                        }
                    }
                    RefImg();
                    OutLog("虚拟机启动成功！");
                }
                // The start guard is released here, so a later Adv_Start call can start a new
                // thread.
                qidongSetup = true;
                StartServer.IsBackground = false;
            }
            catch
            {
                // A failed start releases the guard too, so the next start click is not ignored.
                qidongSetup = true;
            }
        }
        /// <summary>
        /// Ends every process named tadb or adb. It is static and is separate from
        /// XiaoYaoService.KillProcess, which the handlers also call.
        /// </summary>
        public static void KillProcess()
        {
            try
            {
                // ProcessName carries no file extension, and List.Contains compares the strings
                // case-sensitively, so only exact names such as adb match.
                var lstProcess = new List<string>() { "tadb", "adb" };
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (lstProcess.Contains(p.ProcessName))
                    {
                        // A process that cannot be ended, or has already exited, is passed over,
                        // and the later matching processes are still visited.
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same pattern as KillProcess, for the names in this list. The list holds two spellings of
        /// the same name because the case-sensitive match would not treat them as equal.
        /// </summary>
        public static void KillyeshenProcess()
        {
            try
            {
                var lstProcess = new List<string>() { "tadb", "nox_adb", "Nox", "Nox_adb", "NoxVMHandle", "NoxVMSVC" };
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (lstProcess.Contains(p.ProcessName))
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Shows a XiaoYaoService screenshot in the image control. Any error from the screenshot or
        /// the conversion is swallowed, and the old image stays.
        /// </summary>
        private void RefImg()
        {
            try
            {
                // Controls may only be touched on the dispatcher thread. A call from a worker
                // re-enters this method there through the blocking Invoke, so the worker waits
                // until the image is set.
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.Invoke(new Action(RefImg));
                }
                else
                {
                    img_Adv_stat.Source = quaravel.WeChat.Core.Util.ExImage.ChangeBitmapToImageSource(FuncLib.TemService.XiaoYaoService.Screenshot());
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same as RefImg, but takes the screenshot from YeShenService.
        /// </summary>
        private void RefImgyeshen()
        {
            try
            {
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.Invoke(new Action(RefImgyeshen));
                }
                else
                {
                    img_Adv_stat.Source = quaravel.WeChat.Core.Util.ExImage.ChangeBitmapToImageSource(FuncLib.TemService.YeShenService.Screenshot());
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Starts the YeShenService initialization inline when the emulator is not bound, holding
        /// qidongSetup false while it runs, then releases the guard.
        /// </summary>
        private void staryeshen()
        {
            if (!FuncLib.TemService.YeShenService.Binding())
            {
                qidongSetup = false;
                yeshenDetectionAV();
            }
            qidongSetup = true;
        }
        #endregion

        #region 夜神环境初始化安装
        #region 监测虚拟机安装
        /// <summary>
        /// Full YeShenService setup, run on the thread that yeshenchushihua starts. In order, it
        /// makes sure the emulator runs with the required resolution, installs the chat app and the
        /// helper plugin if missing, sets the input method, forwards the plugin port, and
        /// initializes the service when needed. It ends by opening the chat app and restoring the
        /// input method. Most waits poll once a second until a page or check says OK.
        /// </summary>
        private void yeshenDetectionAV()
        {
            //检查虚拟机是否安装
            if (FuncLib.TemService.YeShenService.GetPath() == "")
            {
                // Without an install path nothing else can run: the user may open the installer
                // page, and the method returns.
                if (MsgBox.Show(MsgBoxType.YesNo, null, "检测到您尚未安装虚拟机，是否现在安装虚拟机。") == System.Windows.MessageBoxResult.Yes)
                {
                    try
                    {
                        Process.Start("http://download.example/emulator-setup");
                    }
                    catch
                    {

                    }
                }

                return;
            }
            // Any reply other than OK starts SetStyle on its own thread, while this thread polls
            // for the launcher page.
            if (!FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
            {
                OutLog("正在启动虚拟机");
                chushihuayeshenServer = new Thread(FuncLib.TemService.YeShenService.SetStyle);
                chushihuayeshenServer.IsBackground = true;
                chushihuayeshenServer.SetApartmentState(ApartmentState.STA);//解决吸附位置不正确问题
                chushihuayeshenServer.Start();
                var dt0 = System.DateTime.Now;
                // This wait has no time limit. The method stays here until the launcher page is
                // reported in front.
                while (true)
                {
                    Thread.Sleep(1000);
                    if (FuncLib.TemService.YeShenService.CheckCurentPageName("com.vphone.launcher.Launcher"))
                    {
                        break;
                    }
                }
                OutLog("虚拟机启动成功！");
            }
            // The resolution check goes through XiaoYaoService with a name string. A false result
            // restarts the emulator through YeShenService.
            OutLog("正在检查虚拟机分辨率");
            //设置虚拟机分辨率
            if (FuncLib.TemService.XiaoYaoService.IsNeedtoSetScreenYeshen("Nox") == false)
            {
                OutLog("检测到您的虚拟机分辨率不符合要求，正在为您设置分辨率并重启虚拟机。");
                // Stop, a 4 s pause, then SetStyle is called on this thread, not on a separate
                // one, before the wait for the launcher.
                FuncLib.TemService.YeShenService.Stopquit();
                System.Threading.Thread.Sleep(4000);
                FuncLib.TemService.YeShenService.SetStyle();
                while (true)
                {
                    if (FuncLib.TemService.YeShenService.CheckCurentPageName("com.vphone.launcher.Launcher"))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                OutLog("虚拟机启动完成");
                Thread.Sleep(1000);
            }
            //检查虚拟机返回键
            FuncLib.TemService.YeShenService.Keyevent(Keys.KEYCODE_BACK, 500);


            //检查虚拟机微信安装
            OutLog("正在检查微信安装");
            // After the back key, waits up to 120 s for the launcher page before checking the chat
            // app install.
            var dtBack = System.DateTime.Now;
            while (true)
            {
                if (FuncLib.TemService.YeShenService.CheckCurentPageName("com.vphone.launcher.Launcher"))
                {
                    break;
                }
                if ((System.DateTime.Now - dtBack).TotalSeconds > 120)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
            if (Core.WeChatServices.WeChatService.CheckWeChatApkInstall().Equals("OK"))
            {
                OutLog("微信已安装");
                OutLog("微信:" + Core.WeChatServices.WeChatService.CheckWeChatApkInstall());
            }
            else
            {
                OutLog("微信未安装");
                OutLog("正在为您安装微信...");
                // Installs the APK from APKPackagesPath, then polls once a second until the install
                // check reports OK, for up to 300 s; on timeout the last status is logged instead.
                FuncLib.TemService.YeShenService.Addapk(System.IO.Path.Combine(FuncLib.PublicService.PathService.APKPackagesPath, "weixin_800.apk"));
                var dt0 = System.DateTime.Now;
                while (true)
                {
                    if (Core.WeChatServices.WeChatService.CheckWeChatApkInstall().Equals("OK"))
                    {
                        OutLog("微信安装完成");
                        break;
                    }
                    Thread.Sleep(1000);
                    if ((System.DateTime.Now - dt0).TotalSeconds > 300)
                    {
                        OutLog("微信安装:" + Core.WeChatServices.WeChatService.CheckWeChatApkInstall());
                        break;
                    }
                }
            }
            RefImgyeshen();

            // Set when the plugin had to be installed now. The service initialization below then
            // runs even if the screen-word reply lacks "result".
            bool ok = false;
            //检查通讯服务是否安装
            OutLog("正在检查通讯插件");

            if (!Core.WeChatServices.WeChatService.CheckGetScreenWordApp().Equals("OK"))
            {
                ok = true;
                OutLog("正在自动安装通讯插件");
                FuncLib.TemService.YeShenService.Addapk(System.IO.Path.Combine(FuncLib.PublicService.PathService.APKPackagesPath, "rwxapphelp.apk"));
                var dt0 = System.DateTime.Now;
                // Polls once a second for up to 120 s. On timeout it logs that and goes on, and
                // the plugin status is logged either way.
                while (true)
                {
                    if (Core.WeChatServices.WeChatService.CheckGetScreenWordApp().Equals("OK"))
                    {
                        break;
                    }
                    if ((System.DateTime.Now - dt0).TotalSeconds > 120)
                    {
                        OutLog("安装屏幕取词插件操作超时！");
                        break;
                    }
                    Thread.Sleep(1000);
                }
                OutLog("通讯插件:" + Core.WeChatServices.WeChatService.CheckGetScreenWordApp());
                // Opens the plugin's main activity once after a fresh install.
                FuncLib.TemService.YeShenService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");

                OutLog("通讯插件插件安装完成！");

            }
            else
            {
                OutLog("通讯插件:" + Core.WeChatServices.WeChatService.CheckGetScreenWordApp());
            }

            OutLog("正在设置虚拟机的输入法");
            FuncLib.TemService.YeShenService.SetInputMothed();
            OutLog("输入法设置完成");


            OutLog("正在检测通讯服务");
            // Sets up the port forwarding for the plugin, passing the AVScreenWord port as a
            // string, then opens the plugin and goes back.
            FuncLib.TemService.YeShenService.PortToProt(FuncLib.TemService.XiaoYaoService.AVScreenWord.ToString());
            FuncLib.TemService.YeShenService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");
            FuncLib.TemService.YeShenService.Keyevent(Keys.KEYCODE_BACK, 500);
            // The single | evaluates both sides, so GetScreenWord is always called, even when ok
            // is already true. The block runs if the reply contains "result" or the plugin was
            // just installed.
            if (FuncLib.TemService.XiaoYaoService.GetScreenWord().IndexOf("result") > -1 | ok)
            {
                OutLog("初始化通讯服务");

                OutLog("正在初始化通讯服务");

                // Opens system settings, sends four space key events and touches 45,520, then
                // waits 2.5 s before pushing. The XiaoYaoService path touches 45,570 instead.
                FuncLib.TemService.YeShenService.OpenPage("com.android.settings/com.android.settings.Settings");

                FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                FuncLib.TemService.XiaoYaoService.Touch(45, 520, 1000);
                Thread.Sleep(2500);
                // After the push, a second GetScreenWord reply decides which result line is
                // logged; nothing is retried.
                Core.WeChatServices.WeChatService.PusheWeChatApk();
                if (FuncLib.TemService.YeShenService.GetScreenWord().IndexOf("result") > -1)
                {
                    OutLog("虚拟机通讯插件初始化完成");
                }
                else
                {
                    OutLog("虚拟机通讯插件初始化失败");
                }
            }
            //返回桌面
            FuncLib.TemService.YeShenService.Keyevent(Keys.KEYCODE_BACK, 500);
            // Two back presses bring the desktop forward before the chat app is opened.
            FuncLib.TemService.YeShenService.Keyevent(Keys.KEYCODE_BACK, 500);
            Core.WeChatServices.WeChatService.Open_WeChat();
            OutLog("初始化完成");
            //当端口初始化完成后更改为原来的输入法
            FuncLib.TemService.XiaoYaoService.SetInputMothedYUan();
        }
        /// <summary>
        /// Same idea as GetServer on the YeShenService screen. It first touches lp[0], so the
        /// caller must pass a non-empty list, or the indexer throws. It then tries the stop images
        /// Stop4, Stop, Stop3, Stop0, Stop2 and stop1 in that order. After a match it touches
        /// 380,55 and then the first confirm image found among Ok2, Ok and Ok1.
        /// </summary>
        private void GetServeryeshen(List<System.Drawing.Point> lp)
        {
            // The caller's first point is touched before any search, and the list is then replaced
            // with search results.
            FuncLib.TemService.YeShenService.Touch(lp[0], 600);
            ///停止按钮
            lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Stop4.png");
            if (lp.Count > 0)
            {
                FuncLib.TemService.YeShenService.Touch(380, 55, 600);
                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok2.png");
                if (lp.Count > 0)
                {
                    FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                    return;
                }
                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok.png");
                if (lp.Count > 0)
                {
                    FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                    return;
                }
                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok1.png");
                if (lp.Count > 0)
                {
                    FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                    return;
                }
            }
            else
            {
                ///停止按钮
                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Stop.png");
                if (lp.Count > 0)
                {
                    FuncLib.TemService.YeShenService.Touch(380, 55, 600);
                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok2.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                        return;
                    }
                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                        return;
                    }
                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok1.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                        return;
                    }
                }
                else
                {

                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Stop3.png");
                    if (lp.Count > 0)
                    {
                        FuncLib.TemService.YeShenService.Touch(380, 55, 600);
                        lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok2.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                            return;
                        }
                        lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                            return;
                        }
                        lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok1.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                            return;
                        }
                    }
                    else
                    {
                        lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Stop0.png");
                        if (lp.Count > 0)
                        {
                            FuncLib.TemService.YeShenService.Touch(380, 55, 600);
                            lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok2.png");
                            if (lp.Count > 0)
                            {
                                FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                return;
                            }
                            lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok.png");
                            if (lp.Count > 0)
                            {
                                FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                return;
                            }
                            lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok1.png");
                            if (lp.Count > 0)
                            {
                                FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                return;
                            }
                        }
                        else
                        {
                            lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Stop2.png");
                            if (lp.Count > 0)
                            {
                                FuncLib.TemService.YeShenService.Touch(380, 55, 600);
                                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok2.png");
                                if (lp.Count > 0)
                                {
                                    FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                    return;
                                }
                                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok.png");
                                if (lp.Count > 0)
                                {
                                    FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                    return;
                                }
                                lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok1.png");
                                if (lp.Count > 0)
                                {
                                    FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                    return;
                                }
                            }
                            else
                            {
                                // The last fallback also tries yes.png after the three confirm
                                // images.
                                lp = FuncLib.TemService.YeShenService.FindPic("stop1.png");
                                if (lp.Count > 0)
                                {
                                    FuncLib.TemService.YeShenService.Touch(380, 55, 600);
                                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok2.png");
                                    if (lp.Count > 0)
                                    {
                                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                        return;
                                    }
                                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok.png");
                                    if (lp.Count > 0)
                                    {
                                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                        return;
                                    }
                                    lp = FuncLib.TemService.YeShenService.FindPic("Operation_btn_HookService_Ok1.png");
                                    if (lp.Count > 0)
                                    {
                                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                        return;
                                    }
                                    lp = FuncLib.TemService.YeShenService.FindPic("yes.png");
                                    if (lp.Count > 0)
                                    {
                                        FuncLib.TemService.YeShenService.Touch(lp[0], 500);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private void yeshenchushihua()
        {
           
            // Replaces chushihuaServer with a new STA background thread running yeshenDetectionAV,
            // and returns at once.
            chushihuaServer = new Thread(yeshenDetectionAV);
            chushihuaServer.IsBackground = true;
            chushihuaServer.SetApartmentState(ApartmentState.STA);//解决吸附位置不正确问题
            chushihuaServer.Start();
        }
        #endregion
        #endregion 夜神环境初始化安装

        #region 逍遥安卓环境初始化安装
        /// <summary>
        /// First half of the XiaoYaoService initialization, called from chushihuaxiaoyao. It makes
        /// sure the emulator is installed and running, fixes the resolution, repairs the debug
        /// bridge, installs the chat app and sets the input method. Any exception is caught here,
        /// so chushihuaxiaoyao goes on with the plugin steps.
        /// </summary>
        private void DetectionAV()
        {
            try
            {
                #region 检查虚拟机异常
                //检查虚拟机是否安装
                if (FuncLib.TemService.XiaoYaoService.GetPath() == "")
                {
                    if (MsgBox.Show(MsgBoxType.YesNo, null, "检测到您尚未安装逍遥安卓虚拟机，是否现在安装虚拟机。") == System.Windows.MessageBoxResult.Yes)
                    {
                        try
                        {
                            Process.Start("http://download.example/emulator-setup");
                        }
                        catch
                        {

                        }
                    }

                    return;
                }
                // A failed SetBinding means the emulator is not up. It is run, and the loop below
                // waits up to 120 s for the launcher page.
                if (!FuncLib.TemService.XiaoYaoService.SetBinding())
                {
                    OutLog("检测到你没有启动虚拟机,正在启动虚拟机");
                    FuncLib.TemService.XiaoYaoService.Run();
                    var dt0 = System.DateTime.Now;
                    while (true)
                    {
                        if ((System.DateTime.Now - dt0).TotalSeconds > 120)
                        {
                            break;
                        }
                        FuncLib.TemService.XiaoYaoService.SetBinding();
                        Thread.Sleep(1000);
                        if (FuncLib.TemService.XiaoYaoService.CheckCurentPageName("com.android.launcher3.Launcher"))
                        {
                            break;
                        }
                    }
                    RefImg();
                    OutLog("虚拟机启动成功！");
                }

                

                OutLog("正在检查虚拟机分辨率设置");
                //设置虚拟机分辨率
                if (FuncLib.TemService.XiaoYaoService.IsNeedtoSetScreen("MEmu")==false)
                {
                
                    // To change the resolution, this path kills the emulator's processes, stops
                    // it, waits 4 s, calls SetResolution with the same name string, waits 2 s and
                    // runs it again.
                    FuncLib.TemService.XiaoYaoService.KillProcess();
                    OutLog("检测到您的安卓虚拟机分辨率不符合要求，正在为您设置分辨率并重启虚拟机。");
                    System.Threading.Thread.Sleep(1000);
                    FuncLib.TemService.XiaoYaoService.Stop();
                    System.Threading.Thread.Sleep(4000);
                    FuncLib.TemService.XiaoYaoService.SetResolution("MEmu");
                    System.Threading.Thread.Sleep(2000);
                    FuncLib.TemService.XiaoYaoService.Run();
                    var dt0 = System.DateTime.Now;
                    // Unlike the first start loop, this wait has no 120 s limit. It binds and
                    // polls once a second until the launcher page appears.
                    while (true)
                    {
                        FuncLib.TemService.XiaoYaoService.SetBinding();
                        Thread.Sleep(1000);
                        if (FuncLib.TemService.XiaoYaoService.CheckCurentPageName("com.android.launcher3.Launcher"))
                        {
                            break;
                        }
                    }
                    RefImg();
                    OutLog("虚拟机启动完成");
                    
                }
                //检查虚拟机adb服务是否有问题
                if (!FuncLib.TemService.XiaoYaoService.CheckAdbDevices().Equals("OK"))
                {

                    // Each log line calls CheckAdbDevices again, so the logged text is a fresh
                    // reply, not the one that failed the check.
                    OutLog("adb服务:" + FuncLib.TemService.XiaoYaoService.CheckAdbDevices());
                    FuncLib.TemService.XiaoYaoService.KillProcess();
                    OutLog("adb服务异常软件将重启您的adb服务并重启虚拟机，若果问题仍然存在请卸载电脑上手机助手等一系列软件。");
                    // The debug service is restarted with the argument true, then the code waits
                    // up to 120 s for the launcher page, as in the start loop.
                    FuncLib.TemService.XiaoYaoService.RestartAdvService(true);
                    var dt0 = System.DateTime.Now;
                    while (true)
                    {
                        if ((System.DateTime.Now - dt0).TotalSeconds > 120)
                        {
                            break;
                        }
                        FuncLib.TemService.XiaoYaoService.SetBinding();
                        Thread.Sleep(1000);
                        if (FuncLib.TemService.XiaoYaoService.CheckCurentPageName("com.android.launcher3.Launcher"))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1000);
                    OutLog("adb服务:" + FuncLib.TemService.XiaoYaoService.CheckAdbDevices());
                    OutLog("虚拟机启动完成");
                    Thread.Sleep(1000);
                }

                else
                {
                    OutLog("adb服务:" + FuncLib.TemService.XiaoYaoService.CheckAdbDevices());
                }
                #endregion
                #region 部署虚拟机环境
                #region 检查安装微信


                OutLog("正在检查微信安装");
                // This path uses the Three variants of the install check and the setup call,
                // unlike the YeShenService path.
                if (Core.WeChatServices.WeChatService.CheckThreeWeChatApkInstall().Equals("OK"))
                {
                    OutLog("微信已安装");
                    OutLog("微信:" + Core.WeChatServices.WeChatService.CheckThreeWeChatApkInstall());
                }
                else
                {
                    OutLog("微信未安装");
                    OutLog("微信:" + FuncLib.TemService.XiaoYaoService.CheckAdbDevices());
                    OutLog("正在为您安装微信...");
                    // The install is polled once a second and abandoned after 300 s. The last
                    // status is logged on timeout, and the completion line only once it is OK.
                    Core.WeChatServices.WeChatService.SetupWeChatApk();
                    var dt0 = System.DateTime.Now;
                    while (true)
                    {
                        if (Core.WeChatServices.WeChatService.CheckThreeWeChatApkInstall().Equals("OK"))
                        {
                            OutLog("微信安装完成");
                            break;
                        }
                        Thread.Sleep(1000);
                        if ((System.DateTime.Now - dt0).TotalSeconds > 300)
                        {
                            OutLog("微信安装:" + Core.WeChatServices.WeChatService.CheckThreeWeChatApkInstall());
                            break;
                        }
                    }
                }
                RefImg();

                #endregion
                #region 检查输入法
                OutLog("正在设置虚拟机的输入法");
                // The input method is set here and again in chushihuaxiaoyao, and it is restored
                // only at the end of chushihuaxiaoyao.
                FuncLib.TemService.XiaoYaoService.SetInputMothed();
                OutLog("输入法设置完成");
                #endregion
                #endregion 部署虚拟机
            }
            catch
            {
            }
        }
        #region 基础环境初始化服务/通讯插件初始化
        private void chushihua()
        {
            // Replaces chushihuaServer with a new STA background thread running chushihuaxiaoyao;
            // no flag keeps two of these threads from running.
            chushihuaServer = new Thread(chushihuaxiaoyao);
            chushihuaServer.IsBackground = true;
            chushihuaServer.SetApartmentState(ApartmentState.STA);//解决吸附位置不正确问题
            chushihuaServer.Start();

        }
        /// <summary>
        /// Full XiaoYaoService initialization. It runs DetectionAV, then replaces a plugin whose
        /// version is older than 8, installs the plugin if missing, opens it, checks the port and
        /// initializes the screen-word service when needed. Finally it restores the input method.
        /// </summary>
        private void chushihuaxiaoyao()
        {
            try
            {
                DetectionAV();
                //检查通讯服务是否安装
                OutLog("正在检查通讯插件");
               

                if (Core.WeChatServices.WeChatService.CheckThreeGetScreenWordApp().Equals("OK"))
                {
                    var strVersion = FuncLib.TemService.XiaoYaoService.GetAppInfo("com.rwx.apphelp");
                    // The version text must hold an integer. For example, "7" gives 7 < 8 and the
                    // plugin is uninstalled, so the check below reinstalls it, while "8" keeps it.
                    // A non-numeric value makes Convert throw, and the outer catch ends the whole
                    // initialization.
                    if (!string.IsNullOrWhiteSpace(strVersion) && Convert.ToInt32(strVersion) < 8)
                    {
                        if (FuncLib.TemService.XiaoYaoService.UninstallAPK("com.rwx.apphelp"))
                        {
                            OutLog("卸载成功");
                        }
                    }
                }

                // True when the plugin was installed in this run; it forces the service
                // initialization below.
                bool ok = false;
                if (!Core.WeChatServices.WeChatService.CheckThreeGetScreenWordApp().Equals("OK"))
                {
                    ok = true;
                    OutLog("正在自动安装通讯插件");
                    // Installs the plugin through the chat service, then polls once a second for
                    // up to 120 s.
                    Core.WeChatServices.WeChatService.SetupGetScreenWordApp();
                    var dt0 = System.DateTime.Now;
                    while (true)
                    {
                        if (Core.WeChatServices.WeChatService.CheckThreeGetScreenWordApp().Equals("OK"))
                        {
                            break;
                        }
                        if ((System.DateTime.Now - dt0).TotalSeconds > 120)
                        {
                            OutLog("安装屏幕取词插件操作超时！");
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    OutLog("通讯插件:" + Core.WeChatServices.WeChatService.CheckThreeGetScreenWordApp());
                    FuncLib.TemService.XiaoYaoService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");

                    OutLog("通讯插件插件安装完成！");

                }
                else
                {
                    OutLog("通讯插件:" + Core.WeChatServices.WeChatService.CheckThreeGetScreenWordApp());
                }
                OutLog("正在设置虚拟机的输入法");
                FuncLib.TemService.XiaoYaoService.SetInputMothed();
                OutLog("输入法设置完成");
                //打开通讯插件
                FuncLib.TemService.XiaoYaoService.OpenPage("com.rwx.apphelp/com.rwx.apphelp.MainActivity");
                //检查端口是否设置
                FuncLib.TemService.XiaoYaoService.PortToProtResult(FuncLib.TemService.XiaoYaoService.AVScreenWord.ToString());
                //返回桌面
                FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_BACK, 500);
                OutLog("正在检测通讯服务");
                // Uses a non-short-circuit |, so GetScreenWord is always queried. The block runs
                // when the reply contains "result" or the plugin is new.
                if (FuncLib.TemService.XiaoYaoService.GetScreenWord().IndexOf("result") > -1 | ok)
                {
                    OutLog("初始化通讯服务");

                    OutLog("正在初始化通讯服务");
                    // Waits 500 ms after opening settings, sends four space key events, touches
                    // 45,570 and waits 2.5 s before pushing. The YeShenService path touches 45,520
                    // instead.
                    FuncLib.TemService.XiaoYaoService.OpenPage("com.android.settings/com.android.settings.Settings");
                    System.Threading.Thread.Sleep(500);
                    FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                    FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                    FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                    FuncLib.TemService.XiaoYaoService.Keyevent(Keys.KEYCODE_SPACE, 500);
                    FuncLib.TemService.XiaoYaoService.Touch(45, 570, 1000);
                    Thread.Sleep(2500);
                    Core.WeChatServices.WeChatService.PusheWeChatApk();
                    if (FuncLib.TemService.XiaoYaoService.GetScreenWord().IndexOf("result") > -1)
                    {
                        OutLog("虚拟机通讯插件初始化完成");
                    }
                    else
                    {
                        OutLog("虚拟机通讯插件初始化失败");
                    }
                }
                // Restores the input method once all steps above have run. It is skipped if an
                // exception jumped to the catch.
                FuncLib.TemService.XiaoYaoService.SetInputMothedYUan();
                // The thread running this method, whichever thread the shared field now holds.
                Thread.CurrentThread.IsBackground = false;
                OutLog("初始化完成");
            }
            catch
            {
            }
        }
        #endregion

        #endregion 逍遥安卓环境初始化安装

        // 添加 PropertyChanged 事件
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Chooses the emulator for initialization, with the same decision table as the start
        /// button, but calls chushihua for the XiaoYaoService path instead of Adv_Start.
        /// YshenORXiaoY equal to 3 sends the click through the full selection, and any other value
        /// reuses the stored choice.
        /// </summary>
        private void btn_Adv_Init_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 3)
                {
                    if (FuncLib.TemService.XiaoYaoService.GetPath() != "" && FuncLib.TemService.YeShenService.GetPath() != "")
                    {
                        // Both emulators are running. The modal dialog is shown, and then
                        // Select_xuniji picks a path and the other emulator is stopped.
                        if (FuncLib.TemService.XiaoYaoService.Binding() && FuncLib.TemService.YeShenService.IsConectSucess())
                        {
                            var notice2 = new WpfTemplate.ReminderWindow();
                            notice2.ShowDialog();
                            if (SoftSetting.Setting.Select_xuniji == 1)
                            {
                                FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                                FuncLib.TemService.XiaoYaoService.Stop();
                                Thread.Sleep(1000);
                                // This path stops the XiaoYaoService emulator and waits 1 s on the
                                // UI thread before starting the YeShenService initialization
                                // thread.
                                yeshenchushihua();
                            }
                            else if (SoftSetting.Setting.Select_xuniji == 0)
                            {
                                FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                                FuncLib.TemService.YeShenService.stopyeshen();
                                chushihua();
                            }
                        }
                        else if (FuncLib.TemService.XiaoYaoService.Binding())
                        {
                            SoftSetting.Setting.Select_xuniji = 0;
                            FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                            chushihua();
                        }
                        else if (FuncLib.TemService.YeShenService.IsConectSucess())
                        {
                            FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                            
                            yeshenchushihua();
                            SoftSetting.Setting.Select_xuniji = 1;
                        }
                        else
                        {
                            var notice2 = new WpfTemplate.ReminderWindow();
                            notice2.ShowDialog();
                            if (SoftSetting.Setting.Select_xuniji == 1)
                            {
                                SoftSetting.Setting.Select_xuniji = 1;
                                FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                                FuncLib.TemService.XiaoYaoService.Stop();
                                yeshenchushihua();
                            }
                            else if (SoftSetting.Setting.Select_xuniji == 0)
                            {
                                SoftSetting.Setting.Select_xuniji = 0;
                                FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                                FuncLib.TemService.YeShenService.stopyeshen();
                                chushihua();
                            }
                        }
                    }
                    else if (FuncLib.TemService.XiaoYaoService.GetPath() != "")
                    {
                        FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                        SoftSetting.Setting.Select_xuniji = 0;
                        chushihua();
                    }
                    else if (FuncLib.TemService.YeShenService.GetPath() != "")
                    {
                        FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                        SoftSetting.Setting.Select_xuniji = 1;
                        // Both outcomes start yeshenchushihua. A YeShenService emulator that is
                        // not connected is stopped first.
                        if (!FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
                        {
                            FuncLib.TemService.YeShenService.stopyeshen();
                            yeshenchushihua();
                        }
                        else
                        {
                            yeshenchushihua();
                        }
                    }
                }
                else
                {


                    // A stored choice of 1 stops XiaoYaoService, pauses 1 s on the UI thread and
                    // starts yeshenchushihua; both results of the connection check lead to the
                    // same call.
                    if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 1)
                    {
                        FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 1;
                        FuncLib.TemService.XiaoYaoService.Stop();
                        Thread.Sleep(1000);
                        if (FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
                        {
                            yeshenchushihua();
                        }
                        else
                        {
                            yeshenchushihua();
                        }
                    }
                    // The first block leaves YshenORXiaoY at 1, so at most one of these two blocks
                    // runs. A choice of 0 stops a connected YeShenService emulator, then starts
                    // chushihua.
                    if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 0)
                    {
                        FuncLib.TemService.XiaoYaoService.YshenORXiaoY = 0;
                        if (FuncLib.TemService.YeShenService.ConectSucess().Equals("OK"))
                        {
                            FuncLib.TemService.YeShenService.stopyeshen();
                        }
                        chushihua();


                    }

                }
            }
            catch (Exception)
            {
            }
        }

        #region 输出显示记录
        /// <summary>
        /// The one log sink for the page. It may be called from any thread, and every line is added
        /// on the dispatcher thread. Exceptions are swallowed, so a failed log line never stops the
        /// caller.
        /// </summary>
        private void OutLog(string Log)
        {
            try
            {
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    // Invoke blocks the calling worker until the line is added, so lines from one
                    // thread stay in order.
                    this.Dispatcher.Invoke(new Action<string>(OutLog), Log);
                }
                else
                {
                    // For example, logging "OK" at 14:05:09 adds "14:05:09   OK" followed by a
                    // newline. The new last item is then scrolled into view.
                    lstb_LogOut.Items.Add(string.Format("{0:HH:mm:ss}   {1}{2}", DateTime.Now, Log, Environment.NewLine));
                    lstb_LogOut.ScrollIntoView(lstb_LogOut.Items[lstb_LogOut.Items.Count - 1]);
                    if (PropertyChanged != null)
                    {
                        // Raises PropertyChanged with the list box as the sender and "Items" as
                        // the property name.
                        PropertyChanged(lstb_LogOut, new PropertyChangedEventArgs("Items"));
                    }
                }
            }
            catch
            {

            }
        }
        #endregion
        #region 设置/重启/停止
        /// <summary>
        /// Restarts whichever emulator YshenORXiaoY names. For 0 it stops XiaoYaoService and calls
        /// Adv_Start, which only starts the thread. For 1 it stops YeShenService, waits 1 s on the
        /// UI thread and calls SetStyle synchronously.
        /// </summary>
        private void btn_Adv_Restart_Click(object sender, RoutedEventArgs e)
        {
            if (isStartserver)
            {
                isStartserver = false;
                if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 0)
                {
                    FuncLib.TemService.XiaoYaoService.Stop();
                    Adv_Start();
                }
                if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 1)
                {
                    FuncLib.TemService.YeShenService.stopyeshen();
                    Thread.Sleep(1000);
                    FuncLib.TemService.YeShenService.SetStyle();
                }
                isStartserver = true;
            }
        }

        private void btn_Adv_Stop_Click(object sender, RoutedEventArgs e)
        {
            if (isStartserver)
            {
                isStartserver = false;
                // Stops YeShen when YshenORXiaoY is 1, else XiaoYao.
                if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 1)
                {
                    FuncLib.TemService.YeShenService.stopyeshen();
                }
                else
                {
                    FuncLib.TemService.XiaoYaoService.Stop();
                }
                isStartserver = true;
            }
        }

        #endregion
        #region 备用功能按钮
        private void btn_SetupAdv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the installer page through the shell. Any error is ignored.
                Process.Start("http://download.example/emulator-setup");
            }
            catch
            {

            }
        }

        private void btn_SetupWeChatApk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts the install thread only when no earlier one is running.
                if (WeixinSetup)
                {
                    WeixinSetup = false;
                    weixinhuaServer = new Thread(anzhuanweixin);
                    weixinhuaServer.IsBackground = true;
                    weixinhuaServer.SetApartmentState(ApartmentState.STA);
                    weixinhuaServer.Start();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Installs the chat app on the chosen emulator if the install check does not report OK.
        /// For 0 it uses SetupWeChatApk, for 1 it uses Addapk with the APK path. It then polls once
        /// a second, for up to 300 s, until the check reports OK.
        /// </summary>
        private void anzhuanweixin()
        {
            try
            {
                #region 检查通讯安装
                OutLog("正在检查微信安装");
                if (Core.WeChatServices.WeChatService.CheckWeChatApkInstall().Equals("OK"))
                {
                    OutLog("微信已安装");
                }
                else
                {
                    OutLog("微信未安装");
                    OutLog("正在为您安装微信...");
                    // Only 0 and 1 start an install. Any other value starts nothing, and the loop
                    // below gives up after 300 s.
                    if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 0)
                    {
                        Core.WeChatServices.WeChatService.SetupWeChatApk();
                    }
                    if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 1)
                    {
                        FuncLib.TemService.YeShenService.Addapk(System.IO.Path.Combine(FuncLib.PublicService.PathService.APKPackagesPath, "weixin_800.apk"));
                    }
                    var dt0 = System.DateTime.Now;
                    while (true)
                    {
                        if (Core.WeChatServices.WeChatService.CheckWeChatApkInstall().Equals("OK"))
                        {
                            OutLog("微信安装完成");
                            break;
                        }
                        Thread.Sleep(1000);
                        if ((System.DateTime.Now - dt0).TotalSeconds > 300)
                        {
                            OutLog("微信安装:" + Core.WeChatServices.WeChatService.CheckWeChatApkInstall());
                            break;
                        }
                    }
                }
                #endregion
                // The screenshot always comes from XiaoYaoService, whichever emulator was chosen.
                RefImg();
                WeixinSetup = true;
                weixinhuaServer.IsBackground = false;
            }
            catch
            {

            }
        }

        private void btn_Pictures_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the emulator's Pictures folder only if it exists, on the UI thread. The
            // completion line is logged in both cases.
            var strPath = "/sdcard/Pictures/";
            if (FuncLib.TemService.XiaoYaoService.ExistFolder(strPath))
            {
                FuncLib.TemService.XiaoYaoService.DeleteFolder(strPath);
            }
            OutLog("清除完毕");
        }
        private void btn_StartService_Click(object sender, RoutedEventArgs e)
        {
            // A new Thread is a foreground thread unless told otherwise, so a restart still
            // running keeps the process alive on exit. The lambda's parameter is null, since Start
            // is called without an argument.
            new System.Threading.Thread(t =>
            {
                FuncLib.TemService.XiaoYaoService.RestartAdvService();
            }).Start();
        }
        #endregion

        #region 清理相关数据
        private void btn_Contect_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the UI thread, so the page waits until the contact list has been cleared.
            FuncLib.TemService.XiaoYaoService.ClearNumberList();
        }

        private void btn_WeChat_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the UI thread and calls the chat service directly, without checking which
            // emulator is chosen.
            Core.WeChatServices.WeChatService.ClearWeChatData();
        }

        private void btn_LillChat_Clear_Click(object sender, RoutedEventArgs e)
        {
            // For the XiaoYaoService choice, its processes are killed and StartStopmenuProcess is
            // run. The listed YeShenService processes are killed whatever the choice.
            if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 0)
            {
                FuncLib.TemService.XiaoYaoService.KillProcess();
                FuncLib.TemService.XiaoYaoService.StartStopmenuProcess();
            }
            KillyeshenProcess();
            OutLog("恢复通讯完成");
        }

        private void btn_LillChat_Port_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OutLog("端口检测");
                // The port query runs on its own thread, and the result is logged from there
                // through OutLog.
                Thread CheckPortThread = new Thread(() =>
                {
                    // The reply is trimmed before the checks. An empty reply counts as passed,
                    // like a reply that names the expected local port.
                    string strbdst = FuncLib.TemService.XiaoYaoService.PortToProtResult(FuncLib.TemService.XiaoYaoService.AVScreenWord.ToString()).Trim();
                    if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 0)
                    {
                        if (strbdst.Contains("127.0.0.1:" + FuncLib.TemService.XiaoYaoService.AdvPort.ToString()))
                        {
                            OutLog("端口检测完成");
                        }

                        else if (string.IsNullOrEmpty(strbdst))
                        {
                            OutLog("端口检测完成");
                        }
                        else
                        {
                            OutLog("端口:" + strbdst);
                        }
                    }
                    else if (FuncLib.TemService.XiaoYaoService.YshenORXiaoY == 1)
                    {
                        if (strbdst.Contains("127.0.0.1:62001"))
                        {
                            OutLog("端口检测完成");
                        }
                       
                        else if (string.IsNullOrEmpty(strbdst))
                        {
                            OutLog("端口检测完成");
                        }
                        else
                        {
                            OutLog("端口:" + strbdst);
                        }
                    }
                });
                CheckPortThread.Start();
            }
            catch
            {

            }
        }
        #endregion

    }
}
