/*
 * Lets the user fill several shared lists (accounts, greeting messages, nicknames, signatures,
 * avatar files, collected friend info), pick one of four operations and start, pause, resume or
 * stop it, with the log and enabled state driven back by the operations' events. All list data
 * lives in static collections on FriendOperationService, and the page never binds to them live:
 * every change edits the collection and then calls RefAllList, which rebinds each control.
 * Settings move between SoftSetting.Setting and the controls in SetToForm at construction and in
 * FormToSet at each Start click, while a few controls write their setting immediately on change.
 * The operations raise Outlog, RunStatusChange and RefreshData, possibly off the UI thread, so
 * each handler first re-invokes itself on the page's Dispatcher. The run state is read back from
 * btn_Start's caption, which RunStatusChange sets, so that caption acts as the page's record of
 * whether an operation is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Threading;
using Core.AccountService;
using Core.SettingService;
using ModelService;
using quaravel.WeChat.Core.UI;
using quaravel.WeChat.Core.Util;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using quaravel.WeChat.Core.Util.Outlog;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using System.IO;
using Core.WeChatServices;
using Core.AccountData;
using Core.FriendOperation;
using Core.baseFunService;
using FuncLib.TemService;
using WpfTemplate;
namespace UI.Pages
{
    /// <summary>
    /// Page_FriendOperation.xaml 的交互逻辑
    /// </summary>
    public partial class Pange_FriendOperation : Page
    {
        /// <summary>
        /// Host window used as the owner of every dialog; it stays null until the Loaded handler
        /// fills it, so dialogs opened before the page is loaded get no owner.
        /// </summary>
        Window OwnerWindow;
        /// <summary>
        /// The edit operation is the only one held as an instance; the pick, clear and clear-delete
        /// operations are used through static members and static events.
        /// </summary>
        FriendOperation_Edit fo_Edit;
        /// <summary>
        /// Order matters here: handlers are attached before InitControls selects the greeting mode,
        /// so that selection also fires the SelectionChanged handler, which writes the same value
        /// back to the setting; controls are filled from settings before RefAllList binds the
        /// lists.
        /// </summary>
        public Pange_FriendOperation()
        {
            InitializeComponent();
            InitControlsEvent();
            FuncStatChange();
            InitControls();
            SetToForm();
            RefAllList();
            // Created only after the controls exist, because its events are wired straight to
            // ShowLog and RunStatusChange, which touch the controls.
            fo_Edit = new FriendOperation_Edit();
            #region 编辑资料
            fo_Edit.eOutlog += ShowLog;
            fo_Edit.eRunStatusChange += RunStatusChange;
            #endregion

            #region 采集好友
            // Static events, so the subscription is shared rather than per instance; ShowLog,
            // RunStatusChange and RefAllList each check their thread, so raising these from a
            // worker thread is handled.
            FriendOperation_Pick.Outlog += ShowLog;
            FriendOperation_Pick.RunStatusChange += RunStatusChange;
            // Only the pick operation raises RefreshData, which lets the friend-info list grow on
            // screen while friends are still being collected.
            FriendOperation_Pick.RefreshData += RefAllList;
            #endregion

            #region 清理僵尸粉
            FriendOperation_Clear.Outlog += ShowLog;
            FriendOperation_Clear.RunStatusChange += RunStatusChange;
            #endregion

            #region 清理被删
            FriendOperation_ClearDelete.Outlog += ShowLog;
            FriendOperation_ClearDelete.RunStatusChange += RunStatusChange;
            #endregion
        }

         #region Function
        /// <summary>
        /// Copies saved settings into the controls; a SexMod value other than the three listed
        /// leaves all three sex radio buttons unchecked.
        /// </summary>
        private void SetToForm()
        {
            txt_FiendActivity.Text = SoftSetting.Setting.Operation_FriendActivity.ToString();
            txt_StartLocation.Text = SoftSetting.Setting.Operation_StartLocation.ToString();
            chk_AccountisLoop.IsChecked = SoftSetting.Setting.Operation_AccountIsLoop;
            txt_AccountDelay.Text = SoftSetting.Setting.Operation_AccountDelay.ToString();
            Operation_isLogin.IsChecked = SoftSetting.Setting.Operation_LoginIsLoop;
            switch (SoftSetting.Setting.SexMod)
            {
                case SexType.Boy:
                    rdo_Sex_Boy.IsChecked = true;
                    break;
                case SexType.Girl:
                    rdo_Sex_Girl.IsChecked = true;
                    break;
                case SexType.None:
                    rdo_Sex_None.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Writes the form back to settings before each Start; non-numeric text in the activity,
        /// start-location or delay boxes makes Convert.ToInt32 or int.Parse throw FormatException,
        /// which leaves the click handler before any emulator check or operation start happens.
        /// </summary>
        private void FormToSet()
        {
            SoftSetting.Setting.Operation_FriendActivity = Convert.ToInt32(txt_FiendActivity.Text);
            SoftSetting.Setting.Operation_StartLocation = Convert.ToInt32(txt_StartLocation.Text);
            // IsChecked of a two-state CheckBox is true or false, so reading Value does not meet a
            // null here.
            SoftSetting.Setting.Operation_AccountIsLoop = chk_AccountisLoop.IsChecked.Value;
            SoftSetting.Setting.Operation_AccountDelay = int.Parse(txt_AccountDelay.Text);
            SoftSetting.Setting.Operation_LoginIsLoop = Operation_isLogin.IsChecked.Value;
            #region ClearDelete
            // The greeting selection mode is copied from the combo box's selected wrapper item,
            // the same value its SelectionChanged handler already stores.
            SoftSetting.Setting.Circle_MsgSelectMod = ((SelectedItemBindEnum<EnumerationSelectMod>)ClearDeleteSelectMod_Message.SelectedItem).SelectedEnum;
            #endregion
        }

        /// <summary>
        /// Builds the two-entry greeting mode list (sequence, random) and selects the entry whose
        /// enum matches the saved Circle_MsgSelectMod.
        /// </summary>
        private void InitControls()
        {
            #region ClearDelete
            ClearDeleteSelectMod_Message.ItemsSource = new List<SelectedItemBindEnum<EnumerationSelectMod>>(
                new SelectedItemBindEnum<EnumerationSelectMod>[]{
                    new SelectedItemBindEnum<EnumerationSelectMod>("顺序选取",EnumerationSelectMod.Sequence),
                    new SelectedItemBindEnum<EnumerationSelectMod>("随机选取",EnumerationSelectMod.Random),
                 });
            // Stops at the first match; if nothing matches, the combo box is left with no
            // selection.
            foreach (var Item in ClearDeleteSelectMod_Message.Items)
            {
                if (((SelectedItemBindEnum<EnumerationSelectMod>)Item).SelectedEnum == SoftSetting.Setting.Circle_MsgSelectMod)
                {
                    ClearDeleteSelectMod_Message.SelectedItem = Item;
                    break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Attaches every control handler in one place; most list edits follow the same pattern of
        /// changing a FriendOperationService collection and then calling RefAllList.
        /// </summary>
        private void InitControlsEvent()
        {
            #region 清理僵尸好友
            // Switching the operation re-evaluates which settings boxes apply; see FuncStatChange.
            rdo_Clear.Click += (sender, e) =>
            {
                FuncStatChange();
            };
            rdo_Pick.Click += (sender, e) =>
            {
                FuncStatChange();
            };
            rdo_ClearDelete.Click += (sender, e) =>
            {
                FuncStatChange();
            };
            #endregion

            #region 点击查看运行日志
            // Opens the work-log folder through the shell only if it exists; any failure from the
            // shell start is swallowed so the click never raises.
            txt_CheckOutLog.MouseLeftButtonDown += (sender, e) =>
            {
                try
                {
                    if (Directory.Exists(FuncLib.PublicService.PathService.WorkLogPath))
                    {
                        System.Diagnostics.Process.Start(FuncLib.PublicService.PathService.WorkLogPath);
                    }
                }
                catch
                {

                }
            };
            #endregion

            #region window
            // A Page has no window until it is loaded into one, so the owner is looked up here
            // rather than in the constructor.
            this.Loaded += (sender, e) =>
            {
                OwnerWindow = Window.GetWindow(this);
            };

            // Toggles between pause and resume using FriendOperationService.IsPause as the current
            // state, and forwards to whichever of the pick, clear, edit and clear-delete operations
            // is selected.
            btn_Stop.Click += (sender, e) =>
            {
                if (FriendOperationService.IsPause)
                {
                    if (rdo_Pick.IsChecked == true)
                    {
                        FriendOperation_Pick.Resume();
                    }
                    else if (rdo_Clear.IsChecked == true)
                    {
                        FriendOperation_Clear.Resume();
                    }
                    else if (rdo_Edit.IsChecked == true)
                    {
                        fo_Edit.Resume();
                    }
                    else if (rdo_ClearDelete.IsChecked == true)
                    {
                        FriendOperation_ClearDelete.Resume();
                    }
                    // The caption tracks the pause state; RunStatusChange also resets it whenever
                    // the run state changes.
                    btn_Stop.Content = "暂停发送";
                    // Resume selects the plugin's input method again, as a start does; pause
                    // puts the user's back, as a stop does.
                    XiaoYaoService.SetInputMothed();
                }
                else
                {
                    if (rdo_Pick.IsChecked == true)
                    {
                        FriendOperation_Pick.Pause();
                    }
                    else if (rdo_Clear.IsChecked == true)
                    {
                        FriendOperation_Clear.Pause();
                    }
                    else if (rdo_Edit.IsChecked == true)
                    {
                        fo_Edit.Pause();
                    }
                    else if (rdo_ClearDelete.IsChecked == true)
                    {
                        FriendOperation_ClearDelete.Pause();
                    }
                    btn_Stop.Content = "继续发送";
                    XiaoYaoService.SetInputMothedYUan();
                }

            };
            // Settings are saved first so the operation reads the current form values; the caption
            // then decides between starting and stopping, since RunStatusChange sets it to the
            // running text while an operation runs.
            btn_Start.Click += (sender, e) =>
            {
                FormToSet();
                if (btn_Start.Content.ToString() != "停止发送")
                {
                    #region 切换输入穿参数

                    // Emulator choice is only worked out while YshenORXiaoY is 3; after any branch
                    // below assigns 0 or 1, later Start clicks skip this block.
                    if (XiaoYaoService.YshenORXiaoY == 3)
                    {

                        // Both services report a path: if both also connect, the user picks in
                        // ReminderWindow and the unchosen one is stopped; Select_xuniji 1 gives
                        // YshenORXiaoY 1 and stops XiaoYaoService, Select_xuniji 0 stops
                        // YeShenService and gives 0.
                        if (XiaoYaoService.GetPath() != "" && YeShenService.GetPath() != "")
                        {

                            // Binding and IsConectSucess are each called again in the else-if
                            // tests below when this combined test fails, so each may run more than
                            // once per click.
                            if (XiaoYaoService.Binding() && YeShenService.IsConectSucess())
                            {
                                ReminderWindow re = new ReminderWindow();
                                re.ShowDialog();
                                if (SoftSetting.Setting.Select_xuniji == 1)
                                {
                                    XiaoYaoService.YshenORXiaoY = 1;
                                    XiaoYaoService.Stop();
                                }
                                if (SoftSetting.Setting.Select_xuniji == 0)
                                {
                                    YeShenService.stopyeshen();
                                    XiaoYaoService.YshenORXiaoY = 0;
                                }
                            }
                            else if (XiaoYaoService.Binding())
                            {
                                XiaoYaoService.YshenORXiaoY = 0;
                            }
                            else if (YeShenService.IsConectSucess())
                            {
                                XiaoYaoService.YshenORXiaoY = 1;
                            }
                            else
                            {
                                ReminderWindow re = new ReminderWindow();
                                re.ShowDialog();
                                if (SoftSetting.Setting.Select_xuniji == 1)
                                {
                                    XiaoYaoService.YshenORXiaoY = 1;
                                    XiaoYaoService.Stop();
                                }
                                if (SoftSetting.Setting.Select_xuniji == 0)
                                {
                                    YeShenService.stopyeshen();
                                    XiaoYaoService.YshenORXiaoY = 0;
                                }

                            }

                        }
                        else if (XiaoYaoService.GetPath() != "")
                        {
                            XiaoYaoService.YshenORXiaoY = 0;
                            SoftSetting.Setting.Select_xuniji = 0;
                        }
                        else if (YeShenService.GetPath() != "")
                        {
                            XiaoYaoService.YshenORXiaoY = 1;
                            SoftSetting.Setting.Select_xuniji = 1;
                        }
                    }
                    #endregion

                    // The on-screen log is cleared per run; the work-log file written by ShowLog
                    // is not touched.
                    listBoxLog.Items.Clear();
                    if (rdo_Pick.IsChecked == true)
                    {
                        FriendOperation_Pick.Start();
                    }
                    else if (rdo_Clear.IsChecked == true)
                    {
                        FriendOperation_Clear.Start();
                    }
                    else if (rdo_Edit.IsChecked == true)
                    {
                        fo_Edit.Start();
                    }
                    else if (rdo_ClearDelete.IsChecked == true)
                    {
                        // The clear-delete operation sends greetings, so it is refused until at
                        // least one greeting is in the list.
                        if (ClearDelete_Messagesr.Items.Count < 1 || ClearDelete_Messagesr == null)
                        {
                            MsgBox.Show(MsgBoxType.Message, null, "必须添加一条招呼语");
                            return;
                        }
                        else
                        {
                            FriendOperation_ClearDelete.Start();
                        }

                    }
                    // Called after whichever start branch ran; a refused clear-delete start has
                    // returned above.
                    XiaoYaoService.SetInputMothed();
                }
                else
                {
                    // Stop goes to the operation matching the selected radio button, so changing
                    // the operation choice mid-run would route Stop elsewhere; RunStatusChange
                    // disables the radio buttons while running to prevent that.
                    if (rdo_Pick.IsChecked == true)
                    {
                        FriendOperation_Pick.Stop();
                    }
                    else if (rdo_Clear.IsChecked == true)
                    {
                        FriendOperation_Clear.Stop();
                    }
                    else if (rdo_Edit.IsChecked == true)
                    {
                        fo_Edit.Stop();
                    }
                    else if (rdo_ClearDelete.IsChecked == true)
                    {
                        FriendOperation_ClearDelete.Stop();
                    }
                    XiaoYaoService.SetInputMothedYUan();
                }
            };
            
            #endregion

            #region ClearDelete
            // Greeting edits are refused while an operation runs, since the running operation
            // reads this list; blank input and exact duplicates of an existing string are ignored,
            // and the text is stored untrimmed.
            ClearDeleteAdd_Message.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    var TempMessage = InputBox.Show(InputBox.InputBoxMode.NoCheching, OwnerWindow, "请输入消息");
                    if (!string.IsNullOrWhiteSpace(TempMessage) && FriendOperationService.ClearDeleteMessageList.FindIndex(p => p.String == TempMessage) < 0)
                    {
                        FriendOperationService.ClearDeleteMessageList.Add(new GUIDstring(TempMessage));
                        RefAllList();
                    }
                }
            };
            ClearDeleteRemove_Message.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否删除选中消息") == MessageBoxResult.Yes)
                    {
                        // The selection is copied into a new list before removing, so the loop
                        // does not enumerate the control's live SelectedItems while the data
                        // changes; removal uses the list's equality for GUIDstring.
                        foreach (var Item in new List<GUIDstring>(ClearDelete_Messagesr.SelectedItems.Cast<GUIDstring>()))
                        {
                            FriendOperationService.ClearDeleteMessageList.Remove(Item);
                        }
                        RefAllList();
                    }

                }


            };
            ClearDeleteClear_Message.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否清空所有消息") == MessageBoxResult.Yes)
                    {
                        FriendOperationService.ClearDeleteMessageList.Clear();
                        RefAllList();
                    }
                }

            };
            // Stores the mode as soon as it changes; FormToSet writes the same value again on
            // Start.
            ClearDeleteSelectMod_Message.SelectionChanged += (sender, e) =>
            {
                SoftSetting.Setting.Circle_MsgSelectMod = ((SelectedItemBindEnum<EnumerationSelectMod>)ClearDeleteSelectMod_Message.SelectedItem).SelectedEnum;
            };

            // Only the first selected greeting is edited, and it is found again by Guid so two
            // entries with equal text are still told apart.
            ClearDeleteModify_Message.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    if (ClearDelete_Messagesr.SelectedItems.Count == 0)
                    {
                        return;
                    }
                    GUIDstring SelList = (GUIDstring)ClearDelete_Messagesr.SelectedItems[0];
                    var NewMessage = InputBox.Show(InputBox.InputBoxMode.NoEmpty, OwnerWindow, "请输入消息", SelList.String);
                    if (!string.IsNullOrWhiteSpace(NewMessage))
                    {
                        // The selected item came from this same list through RefAllList, so the
                        // Guid lookup finds it.
                        FriendOperationService.ClearDeleteMessageList.Find(p => p.Guid == SelList.Guid).String = NewMessage;
                        RefAllList();
                    }
                }
            };
            // Imports greetings one per line, read with Encoding.Default (the system's ANSI code
            // page); any exception, such as a read error, is shown and leaves the list as it was at
            // that point.
            ClearDeleteInto_Message.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    try
                    {
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.Title = "选择导入的文件";
                        dialog.Filter = "文本文件(*.txt)|*.txt";
                        // Disposes the Windows Forms dialog once the file has been chosen and
                        // read.
                        using (dialog)
                        {
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                string path = dialog.FileName;
                                if (File.Exists(path))
                                {
                                    var txtLine = File.ReadAllLines(path, Encoding.Default);
                                    if (txtLine != null && txtLine.Length > 0)
                                    {
                                        foreach (var Item in txtLine)
                                        {
                                            // Empty lines are skipped and the rest trimmed, so "
                                            // yo " is added as "yo".
                                            if (!string.IsNullOrEmpty(Item))
                                            {
                                                FriendOperationService.ClearDeleteMessageList.Add(new GUIDstring(Item.Trim()));
                                            }
                                        }
                                        // Dedupes the whole list by text, keeping the first
                                        // occurrence and its Guid; existing ["hi"] plus a file of
                                        // "hi", "yo", " yo " becomes ["hi","hi","yo","yo"] and
                                        // then ["hi","yo"].
                                        List<GUIDstring> idsList = new List<GUIDstring>();
                                        foreach (var TempItem in FriendOperationService.ClearDeleteMessageList)
                                        {
                                            if (!idsList.Exists(t => t.String == TempItem.String))
                                            {
                                                idsList.Add(TempItem);
                                            }
                                        }
                                        FriendOperationService.ClearDeleteMessageList.Clear();
                                        FriendOperationService.ClearDeleteMessageList.AddRange(idsList);
                                        RefAllList();
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        MsgBox.Show(MsgBoxType.Message, OwnerWindow, "导入失败:" + ex.Message);
                    }
                }
            };
            #endregion

            #region 昵称
            // Same rules as for greetings: blank input and exact duplicates are ignored.
            btn_Nick_Add.Click += (sender, e) =>
            {
                var TempNick = InputBox.Show(InputBox.InputBoxMode.NoCheching, OwnerWindow, "请输入昵称");
                if (!string.IsNullOrWhiteSpace(TempNick) && FriendOperationService.lstNick.FindIndex(p => p.String == TempNick) < 0)
                {
                    FriendOperationService.lstNick.Add(new GUIDstring(TempNick));
                    RefAllList();
                }
            };
            btn_Nick_Remove.Click += (sender, e) =>
            {
                if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否删除选中昵称") == MessageBoxResult.Yes)
                {
                    foreach (var Item in new List<GUIDstring>(lb_Nick.SelectedItems.Cast<GUIDstring>()))
                    {
                        FriendOperationService.lstNick.Remove(Item);
                    }
                    RefAllList();

                }
            };
            btn_Nick_Clear.Click += (sender, e) =>
            {
                if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否清空所有昵称") == MessageBoxResult.Yes)
                {
                    FriendOperationService.lstNick.Clear();
                    RefAllList();
                }
            };
            // Stores the combo box index, where 0 is the first XAML item (sequence) and 1 the
            // second (random); -1 would mean no selection.
            cmb_Nick_SelectMode.SelectionChanged += (sender, e) =>
            {
                SoftSetting.Setting.Operation_Nick_Select = cmb_Nick_SelectMode.SelectedIndex;
            };

            // Edits only the first selected nickname, located by Guid rather than by text.
            btn_Nick_Edit.Click += (sender, e) =>
            {
                if (lb_Nick.SelectedItems.Count <= 0)
                {
                    return;
                }
                GUIDstring SelList = (GUIDstring)lb_Nick.SelectedItems[0];
                var NewMessage = InputBox.Show(InputBox.InputBoxMode.NoEmpty, OwnerWindow, "请输入昵称", SelList.String);
                if (!string.IsNullOrWhiteSpace(NewMessage))
                {
                    FriendOperationService.lstNick.Find(p => p.Guid == SelList.Guid).String = NewMessage;
                    RefAllList();
                }

            };
            #endregion

            #region 个性签名
            // Same add rule as for nicknames: blank text and exact duplicates are ignored.
            btn_Signature_Add.Click += (sender, e) =>
            {
                var TempNick = InputBox.Show(InputBox.InputBoxMode.NoCheching, OwnerWindow, "请输入个性签名");
                if (!string.IsNullOrWhiteSpace(TempNick) && FriendOperationService.lstSignature.FindIndex(p => p.String == TempNick) < 0)
                {
                    FriendOperationService.lstSignature.Add(new GUIDstring(TempNick));
                    RefAllList();
                }
            };
            btn_Signature_Remove.Click += (sender, e) =>
            {
                if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否删除选中个性签名") == MessageBoxResult.Yes)
                {
                    foreach (var Item in new List<GUIDstring>(lb_Signature.SelectedItems.Cast<GUIDstring>()))
                    {
                        FriendOperationService.lstSignature.Remove(Item);
                    }
                    RefAllList();
                }
            };
            btn_Signature_Clear.Click += (sender, e) =>
            {
                if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否清空所有个性签名") == MessageBoxResult.Yes)
                {
                    FriendOperationService.lstSignature.Clear();
                    RefAllList();
                }
            };
            cmb_Signature_SelectMode.SelectionChanged += (sender, e) =>
            {
                SoftSetting.Setting.Operation_Signature_Select = cmb_Signature_SelectMode.SelectedIndex;
            };

            // Edits only the first selected signature, located by Guid.
            btn_Signature_Edit.Click += (sender, e) =>
            {
                if (lb_Signature.SelectedItems.Count <= 0)
                {
                    return;
                }
                GUIDstring SelList = (GUIDstring)lb_Signature.SelectedItems[0];
                var NewMessage = InputBox.Show(InputBox.InputBoxMode.NoEmpty, OwnerWindow, "请输入个性签名", SelList.String);
                if (!string.IsNullOrWhiteSpace(NewMessage))
                {
                    FriendOperationService.lstSignature.Find(p => p.Guid == SelList.Guid).String = NewMessage;
                    RefAllList();
                }

            };
            #endregion

            #region 头像
            // Adds chosen image paths, relying on an explicit conversion from string to GUIDstring
            // for both the Contains check and the stored item.
            btn_HeadImg_Add.Click += (sender, e) =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = true;
                openFileDialog.Filter = "图片文件(*.jpeg,*.jpg,*.png,*.bmp,*.gif,*.ico,*.tif,*.tiff)|*.jpeg;*.jpg;*.png;*.bmp;*.gif;*.ico;*.tif;*.tiff";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var Files = openFileDialog.FileNames;
                    int num = 0;
                    // At most 9 new paths are added per click and paths already in the list do not
                    // count; choosing 12 files of which 2 are already listed adds the first 9 new
                    // ones and drops the last one.
                    foreach (var TempFile in Files)
                    {
                        if (!FriendOperationService.lstHeaderImg.Contains((GUIDstring)TempFile))
                        {
                            FriendOperationService.lstHeaderImg.Add((GUIDstring)TempFile);
                            num++;
                            if (num >= 9)
                            {
                                break;
                            }
                        }
                    }
                    RefAllList();
                }
            };
            btn_HeadImg_Remove.Click += (sender, e) =>
            {
                if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否删除选中头像") == MessageBoxResult.Yes)
                {
                    foreach (var Item in new List<GUIDstring>(lb_HeadImg.SelectedItems.Cast<GUIDstring>()))
                    {
                        FriendOperationService.lstHeaderImg.Remove(Item);
                    }
                    RefAllList();
                }
            };
            btn_HeadImg_Clear.Click += (sender, e) =>
            {
                if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否清空所有头像") == MessageBoxResult.Yes)
                {
                    FriendOperationService.lstHeaderImg.Clear();
                    RefAllList();
                }
            };
            cmb_HeadImg_SelectMode.SelectionChanged += (sender, e) =>
            {
                SoftSetting.Setting.Operation_HeadImg_Select = cmb_HeadImg_SelectMode.SelectedIndex;
            };
            #endregion

            #region 性别
            // The sex choice is written to settings on click, not in FormToSet.
            rdo_Sex_Boy.Click += (sender, e) =>
            {
                SoftSetting.Setting.SexMod = SexType.Boy;
            };
            rdo_Sex_Girl.Click += (sender, e) =>
            {
                SoftSetting.Setting.SexMod = SexType.Girl;
            };
            rdo_Sex_None.Click += (sender, e) =>
            {
                SoftSetting.Setting.SexMod = SexType.None;
            };
            #endregion

            #region 好友信息

            // Removes selected friend records from the collected list by reference equality on the
            // copied selection.
            menu_FriendInfo_Remove.Click += (sender, e) =>
            {
                foreach (var Item in new List<WeChatService.WeChatFriendInfo>(lv_FriendInfo.SelectedItems.Cast<WeChatService.WeChatFriendInfo>()))
                {
                    FriendOperationService.lstFriendInfo.Remove(Item);
                }
                RefAllList();
            };
            menu_FriendInfo_Clear.Click += (sender, e) =>
            {
                FriendOperationService.lstFriendInfo.Clear();
                RefAllList();
            };
            // Exports are handled entirely by WeChatService, which reads the collected friend data
            // itself.
            menu_FriendInfo_ExportToExcel.Click += (sender, e) =>
            {
                WeChatService.OutFriendInfoToExcel();
            };
            menu_FriendInfo_ExportToTxt.Click += (sender, e) =>
            {
                WeChatService.OutFriendInfoToTxt();
            };
            menu_FriendInfo_ExportWeChatNameToTxt.Click += (sender, e) =>
            {
                WeChatService.OutWeChatToTxt();
            };

            #endregion

            #region 登陆账号
            // Opens the account picker and appends only accounts whose ID is not already in the
            // list, each wrapped in AccountItem_Status; refused while an operation runs.
            Import_Accounts.Click += (sender, e) =>
             {
                 if (!FriendOperationService.isRun)
                 {
                     SelectAccountsWindows sa = new SelectAccountsWindows() { Owner = OwnerWindow };
                     AccountItem[] ais;
                     // ShowDialog returns a nullable bool; Value is read directly, and true means
                     // the import button was used.
                     if (sa.ShowDialog(out ais).Value/*已点导入*/)
                     {
                         var TempList = new List<AccountItem>(ais).FindAll(t => !FriendOperationService.AccountList.Exists(ts => t.ID == ts.ID));  //去掉已经导入的账号
                         FriendOperationService.AccountList.AddRange(TempList.ConvertAll(t => new AccountItem_Status(t)));
                         RefAllList();
                     }
                 }
             };
            // Context-menu items forward to the buttons through ExButton.PerformClick, so the
            // isRun guard and confirmation live in one handler each.
            Import_Menu_Accounts.Click += (sender, e) =>
            {
                ExButton.PerformClick(Import_Accounts);
            };

            Remove_Accounts.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否删除选中账号") == MessageBoxResult.Yes)
                    {
                        foreach (var Item in new List<AccountItem_Status>(Accounts.SelectedItems.Cast<AccountItem_Status>()))
                        {
                            FriendOperationService.AccountList.Remove(Item);
                        }
                        RefAllList();
                    }
                }
            };
            Remove_Menu_Accounts.Click += (sender, e) =>
            {
                ExButton.PerformClick(Remove_Accounts);
            };

            Clear_Accounts.Click += (sender, e) =>
            {
                if (!FriendOperationService.isRun)
                {
                    if (MsgBox.Show(MsgBoxType.Question, OwnerWindow, "是否删除所有账号") == MessageBoxResult.Yes)
                    {
                        FriendOperationService.AccountList.Clear();
                        RefAllList();
                    }
                }
            };
            Clear_Menu_Accounts.Click += (sender, e) =>
            {
                ExButton.PerformClick(Clear_Accounts);
            };

            // Marks the first selected account as the new start: every account after it is reset
            // to NotRun, any earlier ThisStart mark is cleared, and accounts before it keep their
            // status. For A,B,C,D with B selected, iLoc is 1, so C and D become NotRun and B
            // becomes ThisStart.
            btn_SetStartLocation.Click += (sender, e) =>
            {
                var SelList = new List<AccountItem_Status>(Accounts.SelectedItems.Cast<AccountItem_Status>());
                if (SelList.Count == 0)
                {
                    return;
                }
                // Looks the account up by ID in the shared list to get its position, rather than
                // trusting the position in the control.
                int iLoc = FriendOperationService.AccountList.IndexOf(FriendOperationService.AccountList.Find(p => p.ID == SelList[0].ID));
                foreach (var Item in FriendOperationService.AccountList)
                {
                    if (FriendOperationService.AccountList.IndexOf(Item) > iLoc)
                    {
                        Item.Status = AccountStatusEnum.NotRun;
                    }
                    if (Item.Status == AccountStatusEnum.ThisStart)
                    {
                        Item.Status = AccountStatusEnum.NotRun; //去除以前开始位置
                    }
                }
                FriendOperationService.AccountList.Find(p => p.ID == SelList[0].ID).Status = AccountStatusEnum.ThisStart;

                RefAllList();
            };
            Set_Menu_StartAccounts.Click += (sender, e) =>
            {
                ExButton.PerformClick(btn_SetStartLocation);
            };
            #endregion
        }

        /// <summary>
        /// The collections are plain lists that raise no change notifications, so each control's
        /// ItemsSource is set to null and back to force WPF to re-read them.
        /// </summary>
        void RefAllList()
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                // Invoke is synchronous, so an operation raising RefreshData from a worker thread
                // waits until the UI has rebound.
                this.Dispatcher.Invoke(new Action(RefAllList), null);
                return;
            }

            #region 刷新账户列表
            Accounts.ItemsSource = null;
            Accounts.ItemsSource = FriendOperationService.AccountList;
            #endregion

            #region ClearDelete
            ClearDelete_Messagesr.ItemsSource = null;
            ClearDelete_Messagesr.ItemsSource = FriendOperationService.ClearDeleteMessageList;
            #endregion
            #region 昵称
            lb_Nick.ItemsSource = null;
            lb_Nick.ItemsSource = FriendOperationService.lstNick;
            #endregion

            #region 个性签名
            lb_Signature.ItemsSource = null;
            lb_Signature.ItemsSource = FriendOperationService.lstSignature;
            #endregion

            #region 头像
            lb_HeadImg.ItemsSource = null;
            lb_HeadImg.ItemsSource = FriendOperationService.lstHeaderImg;
            #endregion

            #region 好友信息
            lv_FriendInfo.ItemsSource = null;
            lv_FriendInfo.ItemsSource = FriendOperationService.lstFriendInfo;
            // Once the friend list passes 10 rows it scrolls to the newest entry, so records from
            // a running collection stay in view.
            if (lv_FriendInfo.Items.Count > 10)
            {
                lv_FriendInfo.ScrollIntoView(lv_FriendInfo.Items[lv_FriendInfo.Items.Count - 1]);
            }
            #endregion
        }

        /// <summary>
        /// Locks the inputs while an operation runs and restores them afterwards; the Start and
        /// Stop buttons are then set explicitly because the loop has just disabled them too.
        /// </summary>
        private void RunStatusChange(bool NowRunStatus)
        {
            #region ThreadOther
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new Action<bool>(RunStatusChange), NowRunStatus);
                return;
            }
            #endregion
            // ListView derives from ListBox, so both account and friend-info views are locked as
            // well; CheckBox is not among the listed types, so the loop and login check boxes stay
            // enabled.
            MainGrid.GetVisuals().ToList().ForEach(item =>
            {
                if (item is Button || item is TextBox || item is ComboBox || item is ListBox || item is RadioButton)
                {
                    (item as Control).IsEnabled = !NowRunStatus;
                }
            });
            // This caption is what the Start handler reads to decide between starting and
            // stopping.
            btn_Start.Content = NowRunStatus ? "停止发送" : "开始发送";
            btn_Start.IsEnabled = true;
            btn_Stop.IsEnabled = NowRunStatus;
            // Resets the pause caption so a new run or a stop never shows the resume caption left
            // over from a pause.
            btn_Stop.Content = "暂停发送";
        }
        /// <summary>
        /// Last message written, static so it is shared by all page instances; it suppresses
        /// consecutive repeats in the work-log file.
        /// </summary>
        private static string log = "";
        /// <summary>
        /// Every message is shown on screen with a time stamp, but a message equal to the previous
        /// one is not written to the work log again; "A","A","B","A" shows four lines and writes A,
        /// B, A.
        /// </summary>
        void ShowLog(string msg)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(new Action<string>(ShowLog), msg);
                return;
            }
            listBoxLog.Items.Add(string.Format("{0:HH:mm:ss}:   {1}", DateTime.Now, msg));
            listBoxLog.ScrollIntoView(listBoxLog.Items[listBoxLog.Items.Count - 1]);
            if (!msg.Equals(log))
            {
                Outlog.OutWorkLog(msg);
            }
            log = msg;
        }

        /// <summary>
        /// The friend-activity box is only used by the inactive-friend clearing operation, so it is
        /// enabled only while that operation is selected.
        /// </summary>
        private void FuncStatChange()
        {
            txt_FiendActivity.IsEnabled = rdo_Clear.IsChecked.Value;
        }
        #endregion


    }
}
