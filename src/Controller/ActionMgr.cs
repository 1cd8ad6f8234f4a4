/*
 * Coordinates checking for and installing updates. Public methods run on the UI thread and start
 * worker threads that call the native UpdateWrapper. Results go into m_swItems and the ItemRestore
 * file, and are reported back by posting window messages or by dispatching delegates onto the main
 * window's Dispatcher. WorkingState is shared state that moves between Idle, checking and updating
 * values as each step starts and completes. In the automatic flow, AutoUpdatePrepareThreadProc may
 * block on SpecialFlowEvent until the UI side sets it, then AutoUpdateThreadProc runs a check,
 * joins it and queues StartUpdate. Power and Special2 dialogs are located by window name and
 * deferred through timers while Metro or full-screen mode is detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LiveUpdate.Interop;
using LiveUpdate.Model;
using LiveUpdate.View;
using LiveUpdate.Utility;
using IO = System.IO;
using Application = System.Windows.Application;


namespace LiveUpdate.Controller
{
    /// <summary>
    /// Owns the worker threads, the cached update list and the dialog references used across the
    /// check, update, auto-update and BIOS flows. Most members reach the UI through
    /// ((App)Application.Current), so they need a running App with MainWnd set.
    /// </summary>
    public class ActionMgr
    {
        #region 声明函数指针到App执行

        /// <summary>
        /// Matches StartCheck so AutoUpdateThreadProc can run it synchronously on the UI thread
        /// through Dispatcher.Invoke with a two-element argument array.
        /// </summary>
        private delegate void FnStartCheck(bool downloadInit, bool switchPage = true);

        /// <summary>
        /// Matches StartUpdate, which AutoUpdateThreadProc queues on the UI thread with BeginInvoke
        /// after the check has finished.
        /// </summary>
        private delegate void FnStartUpdate();

        private delegate void FnChangeTextTip(int criticalCount, int recommedCount);

        /// <summary>
        /// Matches MainWindow.ProgressBarCallBack. The first argument is false when
        /// DownloadCallback sends it and true when UpdateCallback sends it, so the window can tell
        /// download progress from install progress.
        /// </summary>
        private delegate void RefreshProgressBarDelegate(bool isUpdate, string name, int percentage);

        /// <summary>
        /// Lets the DelayShowPowerDialog timer callback marshal ShowPowerDialog onto the main
        /// window's Dispatcher, because that method creates WPF windows.
        /// </summary>
        private delegate void ShowPowerDlgDelegate(PowerCtrlMode powerMode);

        /// <summary>
        /// Used by the Special2 timer callback to show the Special2 dialog on the UI thread.
        /// </summary>
        private delegate void ShowSpecial2DlgDelegate();

        /// <summary>
        /// Used by the Special2 timer callback to close the dialog on the UI thread when
        /// full-screen mode cancels the flow.
        /// </summary>
        private delegate void CloseSpecial2DlgDelegate();

        /// <summary>
        /// Used by UpdateBIOSThreadProc to run ReCheckAfterUpdateBIOSFail on the UI thread after a
        /// failed BIOS update.
        /// </summary>
        private delegate void AfterUpdateBIOSFailDelegate();
        #endregion

        #region 属性和变量
        /// <summary>
        /// Read and written from both the UI thread and worker threads. After a wait,
        /// AutoUpdatePrepareThreadProc checks whether it is still Auto_Checking, and
        /// AutoUpdateThreadProc checks whether it is Idle, to learn whether the flow was abandoned
        /// meanwhile.
        /// </summary>
        public WorkingStateMachine WorkingState { get; set; }

        /// <summary>
        /// 可更新软件列表
        /// </summary>
        private IList<SwItem>  m_swItems = new List<SwItem>();

        /// <summary>
        /// Returns the live list held in the field, not a copy. StartUpdate indexes into it with
        /// positions taken from the main window, so it must stay in the same order as the items
        /// that page shows.
        /// </summary>
        public IList<SwItem> SwItems
        {
            get { return m_swItems; }
        }

    	/// <summary>
    	/// 检查线程的函数指针
    	/// </summary>
    	private Thread m_checkThread;

        /// <summary>
        /// 更新线程的函数指针
        /// </summary>
        private Thread m_updateThread;

        /// <summary>
        /// 应答服务器事件的线程的函数指针
        /// </summary>
        private Thread m_autoUpdatePrepareThread;

        /// <summary>
        /// 自动更新线程的函数指针
        /// </summary>
        private Thread m_autoUpdateThread;

        /// <summary>
        /// 保持更新线程的函数指针
        /// </summary>
        private Thread m_keepUpdateThread;

        /// <summary>
        /// 是否需要过滤臨界更新项
        /// </summary>
        private bool m_filterSpecial;

        /// <summary>
        /// 代表前景程序进程已经消失
        /// </summary>
        private bool m_foregroundAppDisappeared;

        /// <summary>
        /// BIOMEFI更新线程的函数指针
        /// </summary>
        private Thread m_updateBIOSThread;

        /// <summary>
        ///  延迟显示电源操作对话框计时器
        /// </summary>
        private System.Timers.Timer m_delayTimer;

        /// <summary>
        /// 事件标记线程与主线程间的事件是否触发
        /// </summary>
        private AutoResetEvent m_SpecialFlowEvent = new AutoResetEvent(false);

        /// <summary>
        /// An AutoResetEvent: each Set releases one WaitOne in AutoUpdatePrepareThreadProc and then
        /// resets itself. Any code that ends the special-item wait must set it, or the prepare
        /// thread stays blocked.
        /// </summary>
        public AutoResetEvent SpecialFlowEvent
        {
            get { return m_SpecialFlowEvent; }
        }

        /// <summary>
        /// 电源事件对话框
        /// </summary>
        public PowerCtrlDlg PowerDlg { get; set; }

        /// <summary>
        /// 重启事件Special2对话框
        /// </summary>
        public Special2PostponeDlg Special2Dlg { get; set; }

        /// <summary>
        /// Special2计时器
        /// </summary>
        private System.Timers.Timer m_special2DelayTimer;

        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public ActionMgr()
        {
            // Every flow starts from Idle. StartCheck, StartUpdate and StartKeepUpdate only
            // promote the state from Idle or from the updating states.
            this.WorkingState = WorkingStateMachine.Idle;

        }
        public ProcessState State { get; set; }

        #region 公有方法

        /// <summary>
        /// 务必在App关闭事件中关闭线程
        /// </summary>
        public void Close()
        {
            // Close stops each worker thread that is still alive and drops its reference. It is
            // meant to run from the App closing event.
            if (m_checkThread != null && m_checkThread.IsAlive)
            {
                m_checkThread.Abort();
                m_checkThread = null;
            }

            if (m_updateThread != null && m_updateThread.IsAlive)
            {
                // Asks the native layer to cancel first, so the in-progress native update is told
                // to stop before its managed thread is aborted.
                UpdateWrapper.CancelUpdate();
                m_updateThread.Abort();
                m_updateThread = null;
            }

            if (m_autoUpdateThread != null && m_autoUpdateThread.IsAlive)
            {
                m_autoUpdateThread.Abort();
                m_autoUpdateThread = null;
            }

            // Releases AutoUpdatePrepareThreadProc if it is blocked in WaitOne, before that thread
            // is aborted below.
            m_SpecialFlowEvent.Set();

            if (m_autoUpdatePrepareThread != null && m_autoUpdatePrepareThread.IsAlive)
            {
                m_autoUpdatePrepareThread.Abort();
                m_autoUpdatePrepareThread = null;
            }

            if (m_keepUpdateThread != null && m_keepUpdateThread.IsAlive)
            {
                m_keepUpdateThread.Abort();
                m_keepUpdateThread = null;
            }

            // The BIOS thread is aborted last. A successful BIOS update triggers a system shutdown
            // from that thread.
            if (m_updateBIOSThread != null && m_updateBIOSThread.IsAlive)
            {
                m_updateBIOSThread.Abort();
                m_updateBIOSThread = null;
            }
            
        }
        /// <summary>
        /// 开始检查更新项
        /// </summary>
        /// <param name="downloadInit">是否需要先更新Download Center</param>
        public void StartCheck(bool downloadInit, bool switchPage = true)
        {
            // Idle becomes Pure_Checking, and Auto_Updating or Pure_Updating becomes
            // Checking_After_Updating. Any other state, such as Auto_Checking, is left as is, so
            // CheckUpgradableComplete can later move Auto_Checking on to Auto_Updating.
            if (this.WorkingState == WorkingStateMachine.Idle)
            {
                this.WorkingState = WorkingStateMachine.Pure_Checking;
            }
            else if (this.WorkingState == WorkingStateMachine.Auto_Updating
                || this.WorkingState == WorkingStateMachine.Pure_Updating)
            {
                this.WorkingState = WorkingStateMachine.Checking_After_Updating;
            }

            // switchPage is false when the caller keeps the current page. AutoUpdateThreadProc
            // passes true.
            if (switchPage)
            {
                ((App)Application.Current).MainWnd.GoToCheckingPage();
            }

            ((App)Application.Current).TrayIcon.ChangeTimerInterval(10000);

            // Aborts any check still running so that only one CheckItemThreadProc writes m_swItems
            // at a time. downloadInit is boxed and passed as the thread parameter.
            CancelCheck();
            m_checkThread = new Thread(CheckItemThreadProc);
            m_checkThread.Start(downloadInit);


        }
        

        /// <summary>
        /// 取消虽然界面上没有提供取消检查的按钮，但是为了程序的完整性，提供方法接口
        /// </summary>
        public void CancelCheck()
        {
            // The reference is cleared even when the thread has already ended, so StartCheck
            // always starts from a null m_checkThread.
            if (m_checkThread != null && m_checkThread.IsAlive)
            {
                m_checkThread.Abort();
            }
            m_checkThread = null;
        }

        /// <summary>
        /// 开始更新
        /// </summary>
        public void StartUpdate()
        {
            // The returned indexes are positions in m_swItems. If either the list or the selection
            // is empty, the state drops to Idle and no thread starts.
            IList<int> selectedIndexes = ((App)Application.Current).MainWnd.GetSelectedIndexes();
            if (m_swItems.Count == 0 || selectedIndexes.Count == 0)
            {
                WorkingState = WorkingStateMachine.Idle;
                return;
            }

            //在前景升檢程式非靜默遣程中採用不同的邏輯，過濾臨界更新項
            List<int> finalSelectedIndexes = new List<int>();
            // m_filterSpecial is set by AutoUpdatePrepareThreadProc when foreground apps were
            // still running. It drops items marked isSpecial or isSpecial2, then clears itself so
            // it affects only this one update. Example: selected [0,2,3] with item 2 special gives
            // [0,3].
            if (m_filterSpecial)
            {
                foreach (var index in selectedIndexes)
                {
                    if (!(m_swItems[index].isSpecial || m_swItems[index].isSpecial2))
                    {
                        finalSelectedIndexes.Add(index);
                    }
                }
                m_filterSpecial = false;
            }
            else
            {
                foreach (var index in selectedIndexes)
                {
                    finalSelectedIndexes.Add(index);
                }
            }           

            // Copies the chosen entries in selection order. This array is what the update thread
            // receives and sends to the native Update call.
            SwItem[] selectedItems = new SwItem[finalSelectedIndexes.Count];
            for (int i = 0; i < finalSelectedIndexes.Count;++i )
            {
                int curIndex = finalSelectedIndexes[i];
                selectedItems[i] = m_swItems[curIndex];
            }

            // When filtering removes every selected item, nothing is installed and the flow ends
            // in Idle.
            if (selectedItems.Length == 0)
            {
                WorkingState = WorkingStateMachine.Idle;
                return;
            }

            // Only Idle is promoted to Pure_Updating. An auto flow keeps Auto_Updating, so a later
            // StartCheck turns it into Checking_After_Updating.
            if (WorkingState == WorkingStateMachine.Idle)
            {
                this.WorkingState = WorkingStateMachine.Pure_Updating;
            }
            ((App)Application.Current).MainWnd.GoToWorkRunningPage();
            ((App)Application.Current).TrayIcon.ChangeTimerInterval(1000);
            // Aborts any earlier update thread before replacing the reference, so that only one
            // update runs at a time.
            if (m_updateThread != null && m_updateThread.IsAlive)
            {
                m_updateThread.Abort();
            }
            // The array is passed as the thread parameter. UpdateItemThreadPorc relies on it
            // having at least one element, which the checks above ensure.
            m_updateThread = new Thread(UpdateItemThreadPorc);
            m_updateThread.Start(selectedItems); 
            
        }

        public void CancelUpdate()
        {
            // Only signals the native layer to cancel. The update thread still returns from
            // UpdateWrapper.Update and posts its completion message.
            UpdateWrapper.CancelUpdate();
        }

        /// <summary>
        /// Installs through UpdateWrapper.KeepUpdate without a selection from the UI. Only the
        /// install-progress callback is wired up for this path.
        /// </summary>
        public void StartKeepUpdate()
        {

            if (this.WorkingState == WorkingStateMachine.Idle)
            {
                this.WorkingState = WorkingStateMachine.Pure_Updating;
            }

            ((App)Application.Current).MainWnd.GoToWorkRunningPage();
            ((App)Application.Current).TrayIcon.ChangeTimerInterval(1000);
            if (m_keepUpdateThread != null && m_keepUpdateThread.IsAlive)
            {
                m_keepUpdateThread.Abort();
            }
            m_keepUpdateThread = new Thread(KeepUpdateItemThreadProc);
            m_keepUpdateThread.Start();
        }

        /// <summary>
        /// 自动更新
        /// </summary>
        public void StartAutoUpdate()
        {
            // The prepare thread may block for a long time on SpecialFlowEvent. Starting a new
            // prepare thread aborts any earlier one that is still alive.
            if (m_autoUpdatePrepareThread != null && m_autoUpdatePrepareThread.IsAlive)
            {
                m_autoUpdatePrepareThread.Abort();
            }
            m_autoUpdatePrepareThread = new Thread(AutoUpdatePrepareThreadProc);
            m_autoUpdatePrepareThread.Start();
        }
        #endregion

        #region 为图标响应效果，准备的公共方法
        /// <summary>
        /// Uses the cached list (refresh false), so no file is read. The tray tooltip is always
        /// updated, but the balloon appears only when the main window is hidden, no auto update is
        /// running, and at least one critical or recommended item exists.
        /// </summary>
        public void ShowItemCountBallon()
        {
            UpgradableItemCollection itemCollection = GetUpgradableItems(false);
            TrayNotifier notifier = ((App)Application.Current).TrayIcon;
            notifier.SetTextTip(itemCollection.CriticalCount, itemCollection.RecommendCount);

            if ((((App)Application.Current).MainWnd.Visibility == Visibility.Hidden)
                && (((App)Application.Current).Start.AutoUpdate == false))
            {
                if (itemCollection.CriticalCount > 0 || itemCollection.RecommendCount > 0)
                {
                    notifier.ShowItemCountBallon(itemCollection.CriticalCount, itemCollection.RecommendCount);
                }
               
            }
        }
        #endregion

        #region 为自动更新准备的公共方法，流程复杂
        /// <summary>
        /// 检查前景程序
        /// </summary>
        public void CheckForegourndApp()
        {
            // Sets Auto_Checking. If foreground apps exist, a non-modal NotifyMsg is shown.
            // Otherwise m_foregroundAppDisappeared is set before the modal Special2 dialog is
            // shown, so that once SpecialFlowEvent is set the prepare thread installs without
            // filtering special items.
            this.WorkingState = WorkingStateMachine.Auto_Checking;
            if (UpdateWrapper.CheckIfForegroundAppsExist())
            {
                NotifyMsg notifyMsg = new NotifyMsg(((App)Application.Current).MainWnd);
                notifyMsg.Show();
            }
            else
            {
                m_foregroundAppDisappeared = true;
                ShowSpecial2Dialog();
            }
        }
        #endregion

        #region 为界面GenericPage准备的公共方法
        /// <summary>
        /// 获取最新的检查结果
        /// </summary>
        public UpgradableItemCollection GetUpgradableItems(Boolean refresh)
        {
            // With refresh true, the list is rebuilt from the ItemRestore file that
            // CheckItemThreadProc wrote. m_swItems is cleared even when the restore fails, so a
            // failed or missing file yields an empty list.
            UpgradableItemCollection itemCollection = new UpgradableItemCollection();
            if (refresh)
            {
                ItemRestore itemRestore = new ItemRestore(IO.FileMode.OpenOrCreate);
                SwItem[] swItems = null;
                bool ok = itemRestore.RestoreItems(ref swItems, itemRestore.GetItemCount());
                itemRestore.Complete();
                m_swItems.Clear(); //为了供更新和重启安装使用，在这里更新对列表
                if (ok && swItems != null)
                {
                    foreach (var curSwItem in swItems)
                    {
                        m_swItems.Add(curSwItem);
                    }                  
                }
            }

            // index is the position in m_swItems and curSwItem.index is the item's own field.
            // Keeping both lets the page map a selection back to a list position for StartUpdate.
            int index = 0;
            foreach (var curSwItem in m_swItems)
            {
                // Items matching CheckSelfSWItem are flagged, so that CheckSelfUpdateItem can
                // later find the program's own update entry.
                bool isSelfSWItem = CheckSelfSWItem(curSwItem);

                itemCollection.AddItem(index,
                                       curSwItem.index,
                                       curSwItem.severity,
                                       curSwItem.name,
                                       curSwItem.version,
                                       (int)curSwItem.size,
                                       curSwItem.description,
                                       (int)curSwItem.releaseTime,
                                       isSelfSWItem);
                index++;
            }

            itemCollection.CheckAdjustDependence();
            return itemCollection;
        }

        public void CheckUpgradableComplete()
        {
            // Completion of any check refreshes the scheduled task first. Then a manual check
            // returns to Idle and an automatic check moves on to Auto_Updating; any other state is
            // unchanged.
            SystemHelp.SetTaskSchedule();

            if (this.WorkingState == WorkingStateMachine.Pure_Checking || this.WorkingState == WorkingStateMachine.Checking_After_Updating)
            {
                this.WorkingState = WorkingStateMachine.Idle;
            }
            else if (this.WorkingState == WorkingStateMachine.Auto_Checking)
            {
                this.WorkingState = WorkingStateMachine.Auto_Updating;
            }

        }

        public void InstallUpgradableComplete()
        {
            ((App)Application.Current).TrayIcon.ShowUpdateCompleteBallon();
        }

         /// <summary>
        /// 界面选择立即重启时触发
        /// </summary>
         public void NeedRestart()
         {
             
             // A power dialog cannot be shown over Metro or full-screen mode. The main window is
             // hidden and the dialog is retried after INTERVAL_FOR_METRO; otherwise the modal
             // dialog opens at once. NeedShutdown and NeedShutdown2 follow the same pattern with
             // their own mode.
             if (UpdateWrapper.IsMetroMode() || UpdateWrapper.CheckIfInFullScreenMode())
             {
                 ((App)Application.Current).MainWnd.Hide();
                 //无法在当前状况显示电源，等待一段时间在显示
                DelayShowPowerDialog(Constants.INTERVAL_FOR_METRO, PowerCtrlMode.Reboot);
             }
             else
             {
                 ShowPowerDialog(PowerCtrlMode.Reboot);
             }
         }

         public void NeedShutdown()
         {
             if (UpdateWrapper.IsMetroMode() || UpdateWrapper.CheckIfInFullScreenMode())
             {
                 ((App)Application.Current).MainWnd.Hide();
                 //无法在当前状况显示电源，等待一段时间在显示
                 DelayShowPowerDialog(Constants.INTERVAL_FOR_METRO, PowerCtrlMode.Shutdown);
             }
             else
             {
                 ShowPowerDialog(PowerCtrlMode.Shutdown);
             }
         }

         public void NeedShutdown2()
         {
             if (UpdateWrapper.IsMetroMode() || UpdateWrapper.CheckIfInFullScreenMode())
             {
                 ((App)Application.Current).MainWnd.Hide();
                 //无法在当前状况显示电源，等待一段时间在显示
                 DelayShowPowerDialog(Constants.INTERVAL_FOR_METRO, PowerCtrlMode.Shutdown2);
             }
             else
             {
                 ShowPowerDialog(PowerCtrlMode.Shutdown2);
             }
         }         

         /// <summary>
         /// 稍后提醒/取消
         /// </summary>
         /// <param name="delayInterval">稍后提醒时间</param>
         public void Postpone(double delayInterval, PowerCtrlMode mode)
         {
             // Reuses the deferred path. The mode given here replaces any pending timer, and the
             // timer callback rechecks Metro and full-screen mode.
             DelayShowPowerDialog(delayInterval, mode);
         }

         public void TryResumePowerDialog()
         {
             // Shows the existing dialog object again without creating a new one. It does nothing
             // if no dialog has been created.
             if (PowerDlg != null)
             {
                 PowerDlg.Show();
             }
         }

        public LogInfoCollection GetLogCollection()
         {
             
             // Creates a new collection on every call; nothing is cached here.
             LogInfoCollection logInfoCollection= new LogInfoCollection();
             return logInfoCollection;
         }

         public void ClearLog()
         {
             UpdateWrapper.ClearLogs();
         }

         public void ShowErrorWnd(string errorMessage)
         {
             // During an automatic check or update no error window appears; both flags are cleared
             // instead. In the manual case the main window is disabled until RecoverFromErrorWnd
             // re-enables it. In both cases the flow ends in Idle, which also stops
             // AutoUpdateThreadProc from queuing an update.
             if (((App)Application.Current).Start.AutoUpdate || ((App)Application.Current).Start.AutoCheck)
             {
                 ((App)Application.Current).Start.AutoUpdate = false;
                 ((App)Application.Current).Start.AutoCheck = false;
             }
             else
             {
                 ((App)Application.Current).MainWnd.SelfEnabled(false);
                 ((App)Application.Current).MainWnd.Show();
                 ErrorMsg errorMsg = new ErrorMsg(((App)Application.Current).MainWnd, errorMessage);
                 errorMsg.Show();
             }

             WorkingState = WorkingStateMachine.Idle;
         }

         public void RecoverFromErrorWnd()
         {
             ((App)Application.Current).MainWnd.SelfEnabled(true);
         }

         /// <summary>
         /// 代表正在连接服务器，需要停止图标计时器
         /// </summary>
         public void PauseIconTimer()
         {
             ((App)Application.Current).TrayIcon.PauseIconTimer();
         }

         /// <summary>
         /// 代表已经与服务器建立了连接，恢复图标计时器
         /// </summary>
         public void ResumeIconTimer()
         {
             ((App)Application.Current).TrayIcon.ResumeIconTimer();
         }

         /// <summary>
         /// Returns the checkbox state of the first item flagged IsSelf. It returns true when the
         /// collection has no self item.
         /// </summary>
         public bool CheckSelfUpdateItem(UpgradableItemCollection itemCollection)
         {
             for (int i = 0; i < itemCollection.Count; i++)
             {
                 UpgradableItem item = itemCollection[i];
                 if (item.IsSelf)
                 {
                     return (bool)(item.Selected.IsChecked);
                 }
             }
             return true;
         }
         #endregion

        #region 电源对话框相关方法
         /// <summary>
         /// 延迟显示电源操作对话框
         /// </summary>
         private void DelayShowPowerDialog(double delayInterval, PowerCtrlMode mode)
         {
             // On the first deferral, a dialog object is created and the main window disabled, but
             // the dialog is not shown yet. TryResumePowerDialog can show it before the timer
             // fires.
             if (PowerDlg == null)
             {
                 ((App)Application.Current).MainWnd.SelfEnabled(false);
                 PowerDlg = new PowerCtrlDlg(((App)Application.Current).MainWnd, mode);
             }

             // Stops the previous timer so that only the latest deferral, with its mode, remains
             // pending.
             if (m_delayTimer != null)
             {
                 m_delayTimer.Stop();
             }

             m_delayTimer = SystemHelp.SetTimeOut(delayInterval, () =>
             {
                 // If Metro or full-screen mode is still active when the timer fires, it re-arms
                 // itself with INTERVAL_FOR_METRO instead of showing anything. Otherwise it
                 // dispatches ShowPowerDialog to the UI thread.
                 if (UpdateWrapper.IsMetroMode() || UpdateWrapper.CheckIfInFullScreenMode())
                 {
                     //无法在当前状况显示电源，等待一段时间在显示
                     DelayShowPowerDialog(Constants.INTERVAL_FOR_METRO, mode);
                 }
                 else
                 {
                     ShowPowerDlgDelegate showDlg = ShowPowerDialog;
                     ((App)Application.Current).MainWnd.Dispatcher.BeginInvoke(showDlg, mode);
                 }
             });
         }

         /// <summary>
         /// 显示电源操作对话框
         /// </summary>
         private void ShowPowerDialog(PowerCtrlMode mode)
         {
             ((App)Application.Current).MainWnd.SelfEnabled(false);
             ((App)Application.Current).MainWnd.Show();
             // The window name acts as a single-instance check. A new modal dialog is created only
             // when none is open; otherwise the stored PowerDlg is shown again. ShowDialog blocks
             // until the dialog closes.
             if (Win32Natives.FindWindow(null, "ALUPowerCtrlDlg") == IntPtr.Zero)
             {
                 PowerCtrlDlg powerDlg = new PowerCtrlDlg(((App)Application.Current).MainWnd, mode);
                 PowerDlg = powerDlg;
                 powerDlg.ShowDialog();
             }
             else
             {
                 TryResumePowerDialog();
             }
         }
        #endregion

        #region Special2相关方法
         /// <summary>
         /// 显示Special2对话框
         /// </summary>
         public void DelayShowSpecial2Dialog(double delayInterval)
         {         

             // Stops any pending Special2 timer so that only one callback is armed.
             if (m_special2DelayTimer != null)
             {
                 m_special2DelayTimer.Stop();
             }

             m_special2DelayTimer = SystemHelp.SetTimeOut(delayInterval, () =>
             {
                 // In Metro mode the dialog is deferred again, but full-screen mode abandons the
                 // automatic flow.
                 if (UpdateWrapper.IsMetroMode())
                 {
                     //无法在当前状况显示电源，等待一段时间在显示
                     DelayShowSpecial2Dialog(Constants.INTERVAL_FOR_METRO);
                 }
                 else if (UpdateWrapper.CheckIfInFullScreenMode())
                 {
                     ((App)Application.Current).Action.WorkingState = WorkingStateMachine.Idle;
                     ((App)Application.Current).Action.SpecialFlowEvent.Set();
                     CloseSpecial2DlgDelegate closeDlg = CloseSpecial2Dialog;
                     ((App)Application.Current).MainWnd.Dispatcher.BeginInvoke(closeDlg);
                 }
                 else
                 {
                     ShowSpecial2DlgDelegate showDlg = ShowSpecial2Dialog;
                     ((App)Application.Current).MainWnd.Dispatcher.BeginInvoke(showDlg);
                 }
             });


         }

         private void ShowSpecial2Dialog()
         {
             //如果没有弹出过此对话框（同样的窗口名称没有找到），弹出对话框
             ((App)Application.Current).MainWnd.SelfEnabled(false);
             ((App)Application.Current).MainWnd.Show();
             // Same single-instance check as the power dialog, here using the Special2 window
             // name. An open dialog is shown again instead of creating a second one.
             if (Win32Natives.FindWindow(null, "ALUSpecial2PostponeDlg") == IntPtr.Zero)
             {
                 Special2PostponeDlg special2Dlg = new Special2PostponeDlg(((App)Application.Current).MainWnd);
                 // Set before ShowDialog, which blocks until the dialog closes, so that
                 // CloseSpecial2Dialog and TryResumeSpecial2Dialog reach the open dialog.
                 Special2Dlg = special2Dlg;
                 special2Dlg.ShowDialog();
             }
             else
             {
                 //恢复Special2对话框
                 TryResumeSpecial2Dialog();
             }
         }

         /// <summary>
         /// Re-enables the main window first, so it is usable even when no dialog is open to close.
         /// </summary>
         private void CloseSpecial2Dialog()
         {
             ((App)Application.Current).MainWnd.SelfEnabled(true);
             // Closes only when the window exists and a reference is held, then clears the
             // reference so later resume calls do nothing.
             if (Win32Natives.FindWindow(null, "ALUSpecial2PostponeDlg") != IntPtr.Zero && Special2Dlg != null)
             {
                 Special2Dlg.Close();
                 Special2Dlg = null;
             }
         }

         /// <summary>
         /// 恢复Special2对话框
         /// </summary>
         public void TryResumeSpecial2Dialog()
         {
             // Requires both the open window and the stored reference, so it does nothing after
             // CloseSpecial2Dialog has run.
             if (Win32Natives.FindWindow(null, "ALUSpecial2PostponeDlg") != IntPtr.Zero && Special2Dlg != null)
             {
                 Special2Dlg.Show();
             }
         }
        #endregion
        #region 忙碌线程体

         /// <summary>
         /// 定时检查前景应用程序
         /// </summary>
         private void AutoUpdatePrepareThreadProc()
         {
             //如果静默DC已经在执行，就不再重复执行
             if (Win32Natives.FindWindow(null, "BRIVERIA LiveUpdate Notify Message Window")
                != IntPtr.Zero)
             {
                 return;
             }
             // Both flags are reset here, so values left by an earlier run cannot affect
             // filtering.
             this.WorkingState = WorkingStateMachine.Auto_Checking;
             bool continueTo = false;
             m_filterSpecial = false;
             m_foregroundAppDisappeared = false;
             bool isSpecial = false;
             bool isSpecial2 = false;
             // Asks the native layer which kinds of special item exist. The branch below depends
             // on the combination and on CriticalStrategy being Auto.
             UpdateWrapper.CheckIfSecialItemsExist(ref isSpecial, ref isSpecial2);
             // Special items while foreground apps run: the balloon prompts the user and the
             // thread waits for the UI side to set SpecialFlowEvent. If isSpecial holds but no
             // foreground app runs and isSpecial2 is false, control falls through to the last
             // branch and continues without filtering.
             if (isSpecial && UpdateWrapper.CheckIfForegroundAppsExist()
                 && ((App)Application.Current).Setting.CriticalStrategy == UpdateStrategy.Auto)
             {
                 ((App)Application.Current).TrayIcon.ShowUpdateTriggerBallon();           
                 
                 SpecialFlowEvent.WaitOne();
                 // Continues only if the state is still Auto_Checking after the wait. Special
                 // items are filtered out unless CheckForegourndApp found that the foreground apps
                 // had closed.
                 if (WorkingState == WorkingStateMachine.Auto_Checking)
                 {
                     continueTo = true;
                     if (!m_foregroundAppDisappeared)
                     {
                         m_filterSpecial = true;
                     }
                     else
                     {
                         m_filterSpecial = false;
                     }                   
                 }
                 else
                 {
                     continueTo = false;
                 }
             }
             else if (isSpecial2
                 && ((App)Application.Current).Setting.CriticalStrategy == UpdateStrategy.Auto)
             {
                 //如果为Special2更新项，先检查系统是否在全屏模式下
                 //如果在，就放弃此次检查
                 if (UpdateWrapper.CheckIfInFullScreenMode())
                 {
                     // Full-screen mode abandons this run. continueTo stays false, so no update
                     // thread starts.
                     WorkingState = WorkingStateMachine.Idle;
                 }
                 else
                 {
                     ((App)Application.Current).TrayIcon.ShowUpdateTriggerBallon();

                     // Same wait and decision as the isSpecial branch above.
                     SpecialFlowEvent.WaitOne();
                     if (WorkingState == WorkingStateMachine.Auto_Checking)
                     {
                         continueTo = true;
                         if (!m_foregroundAppDisappeared)
                         {
                             m_filterSpecial = true;
                         }
                         else
                         {
                             m_filterSpecial = false;
                         }                   
                     }
                     else
                     {
                         continueTo = false;
                     }
                 }
             }
             else
             {
                 // With no special items, or a strategy other than Auto, the update continues at
                 // once without filtering.
                 continueTo = true;
             }

             if (continueTo)
             {
                 // Replaces any earlier auto-update thread that is still alive before starting the
                 // check-then-update sequence.
                 if (m_autoUpdateThread != null && m_autoUpdateThread.IsAlive)
                 {
                     m_autoUpdateThread.Abort();
                 }
                 m_autoUpdateThread = new Thread(AutoUpdateThreadProc);
                 m_autoUpdateThread.Start();
             }
         }

         /// <summary>
         /// 自动完成更新
         /// </summary>
         private void AutoUpdateThreadProc()
         {
             FnStartCheck startCheck = StartCheck;
             // Arguments for StartCheck: downloadInit false, so the Download Center is not updated
             // first, and switchPage true.
             Object[] checkParams = new Object[2] { false, true };
             // Invoke returns once StartCheck has run on the UI thread, so the check thread has
             // been started by then. It is joined through a copy, because the thread clears
             // m_checkThread itself when it ends, which may already have happened.
             ((App)Application.Current).MainWnd.Dispatcher.Invoke(startCheck, checkParams);
             Thread checkThread = m_checkThread;
             if (checkThread != null)
             {
                 checkThread.Join();
             }
             // Waits a further second (Thread.Sleep takes milliseconds) after the check thread
             // ends, before reading WorkingState.
             Thread.Sleep(1000);
             // A non-Idle state means the flow is still live, so StartUpdate is queued on the UI
             // thread. If something set Idle, such as ShowErrorWnd, the flags are cleared instead,
             // so a later manual update is not filtered.
             if (WorkingState != WorkingStateMachine.Idle)
             {
                 FnStartUpdate startUpdate = StartUpdate;
                 ((App)Application.Current).MainWnd.Dispatcher.BeginInvoke(startUpdate, (Object[])null);
             }
             else
             {
                 m_filterSpecial = false;
                 m_foregroundAppDisappeared = false;
             }
             m_autoUpdateThread = null;
         }



         /// <summary>
         /// 检查更新项工作的线程体
         /// </summary>
         /// <param name="param">函数指针：StartCheck</param>
         private void CheckItemThreadProc(Object param)
         {
             // Both native calls follow a size-query pattern: first called with a null buffer to
             // learn the byte length in nLen, then called again with an array. downloadInit picks
             // the variant that also prepares the Download Center.
             bool downloadInit = (bool)param;
             StartMgr mgr = ((App)Application.Current).Start;
            
             uint nRet = (uint)UpdateResult.SUCCESS;

             int dwFlags = 0;
             // With no internet connection, m_swItems and the restore file are left untouched and
             // only the error code is reported.
             if (Win32Natives.InternetGetConnectedState(ref dwFlags, 0) == false)
             {
                 nRet = (uint)UpdateResult.INTERNET_NOT_AVAILABLE;
             }
             else
             {
                 int nLen = 0;
                 if (downloadInit)
                 {
                     nRet = UpdateWrapper.GetUpgradableItemsForCheckButton(mgr.RunningMode, null, ref nLen);
                 }
                 else
                 {
                     nRet = UpdateWrapper.GetUpgradableItems(mgr.RunningMode, null, ref nLen);
                 }
                 int itemCount = 0;

                 // Retries up to three times when the byte length changes between calls or the
                 // result is NOT_COMPLETED. After the third attempt, the last buffer and itemCount
                 // are used as they are.
                 int times = 3; //最多尝试3次
                 // SizeOf returns the unmanaged size of SwItem, which is the unit for the byte
                 // lengths the native layer exchanges.
                 int itemSize = Marshal.SizeOf(default(SwItem));
                 SwItem[] items = null;
                 while (times > 0)
                 {
                     // Rounds up. Example: itemSize 100 and nLen 250 give itemCount 3. The second
                     // call must then report nLen 300 for the loop to stop; otherwise it retries
                     // with the new length.
                     if (nLen % itemSize == 0)
                     {
                         itemCount = nLen / itemSize;
                     }
                     else
                     {
                         itemCount = nLen / itemSize + 1; //为了照顾结构体的补齐，可能会出现不足一个的情况，此时多分配一个空间，确保不会忽略项
                     }
                     // Zero bytes means there are no items. The loop ends and the code below
                     // clears the list and deletes the restore file.
                     if (itemCount == 0)
                     {
                         break;
                     }
                     items = new SwItem[itemCount];
                     if (downloadInit)
                     {
                         nRet = UpdateWrapper.GetUpgradableItemsForCheckButton(mgr.RunningMode, items, ref nLen);
                     }
                     else
                     {
                         nRet = UpdateWrapper.GetUpgradableItems(mgr.RunningMode, items, ref nLen);
                     }
                     //为了照顾Windows的结构体补齐，出现了加长一个结构体的情况， 此时itemCount=nLen / itemSize + 1，那么需要再次循环
                     //上面则使用nLen == itemSize * itemCount来确保
                     if (nLen == itemSize * itemCount && nRet != (uint)UpdateResult.NOT_COMPLETED) 
                     {
                         break;
                     }
                     times--;
                 }


                 // The list is replaced in place, so callers holding SwItems see the new contents.
                 m_swItems.Clear();
                 if (itemCount > 0)
                 {
                     for (int i = 0; i < itemCount; i++)
                     {
                         m_swItems.Add(items[i]);
                     }

                     // FileMode.Create overwrites the previous record. GetUpgradableItems(true)
                     // reads this file back.
                     ItemRestore itemRestore = new ItemRestore(IO.FileMode.Create);
                     itemRestore.RecordItems(items, itemCount);
                     itemRestore.Complete();
                 }
                 else
                 {
                     ItemRestore.DeleteFile();
                 }
             }

             // Posts message 1124 with the result code as wParam. PostMessage does not wait, so
             // the thread does not block on the UI.
             Message message = Message.Create(((App)Application.Current).MainWnd.Hwnd, 
            1124, new IntPtr(nRet), IntPtr.Zero);
             Win32Natives.PostMessage(message.HWnd, message.Msg, message.WParam, message.LParam);

             // The thread clears its own reference when done, which is why AutoUpdateThreadProc
             // joins through a local copy.
             m_checkThread = null;
         }

         /// <summary>
         /// 进行所有需要升级的软件的安装工作
         /// </summary>
         private void UpdateItemThreadPorc(Object param)
         {
             // The selected names are saved into Setting.SelectedItemNames before installing.
             SwItem[] selectedItems = (SwItem[])param;
             string[] selectedItemStrings = new string[selectedItems.Length];
             for (int i = 0; i < selectedItems.Length; ++i)
             {
                 selectedItemStrings[i] = selectedItems[i].name;
             }
             ((App)Application.Current).Setting.SelectedItemNames = selectedItemStrings;

             bool finalSelfUpdate = false;
             foreach (SwItem curItem in selectedItems)
             {
                 if (CheckSelfSWItem(curItem))
                 {
                     finalSelfUpdate = true;
                     break;
                 }
             }

             // If the program's own update is among the selected items, the restore file is
             // deleted.
             if (finalSelfUpdate)
             {
                 ItemRestore.DeleteFile();
             }

             //对每个更新项的安装类型（紧急，推荐）判断，只要有一个为紧急，就需要安装之后重启
             int itemSize = Marshal.SizeOf(selectedItems[0]);
             bool specialRestart = false;
             foreach (var curItem in selectedItems)
             {
                 if (curItem.severity == (int)SWITEM_SEVERITY.SWITEM_SEVERITY_CRITICAL)
                 {
                     specialRestart = true;
                     break;
                 }
             }

             uint dwFlags = 0;
             // Both restart flags are requested if any item is critical or RunningMode is false;
             // otherwise dwFlags stays 0.
             if (specialRestart || !((App)Application.Current).Start.RunningMode)
             {
                 dwFlags = (uint)(RESTART_FLAG.DURING_UPDATE + RESTART_FLAG.AFTER_UPDATE);
             }

             uint nRet = UpdateWrapper.Update(dwFlags, 
                 ((App)Application.Current).Start.RunningMode, 
                 selectedItems, 
                 selectedItems.Length * itemSize, 
                 DownloadCallback, 
                 UpdateCallback);
             // Posts message 1224 with the result code as wParam, the same message
             // KeepUpdateItemThreadProc posts.
             Message message = Message.Create(((App)Application.Current).MainWnd.Hwnd, 
             1224, new IntPtr(nRet), IntPtr.Zero);
             Win32Natives.PostMessage(message.HWnd, message.Msg, message.WParam, message.LParam);
             m_updateThread = null;
         }

         /// <summary>
         /// 安装所有可安装的项
         /// </summary>
         private void KeepUpdateItemThreadProc()
         {
             // Installs with only the install-progress callback, then reports through the same
             // message 1224 as UpdateItemThreadPorc.
             uint nRet = UpdateWrapper.KeepUpdate(UpdateCallback);

             Message message = Message.Create(((App)Application.Current).MainWnd.Hwnd, 
                 1224, new IntPtr(nRet), IntPtr.Zero);
             Win32Natives.PostMessage(message.HWnd, message.Msg, message.WParam, message.LParam);
             m_keepUpdateThread = null;
         }

         /// <summary>
         /// 检查的时候下载Download Center的时候安装Download Center之前的回调函数
         /// </summary>
         /// <param name="name">软件名称</param>
         /// <param name="percentage">进度</param>
         private void DownloadCallback(String name, int percentage)
         {
             // Called from the native update on a worker thread. It returns quietly once the
             // application has gone away, and uses BeginInvoke so the native call is not held up
             // waiting for the UI.
             if (Application.Current == null)
             {
                 return;
             }
             Object[] parms = new object[] { false, name, percentage };
             MainWindow curWindow = ((App)Application.Current).MainWnd;
             if (curWindow != null)
             {
                 RefreshProgressBarDelegate fn = curWindow.ProgressBarCallBack;
                 curWindow.Dispatcher.BeginInvoke(fn, parms);
             }         
         }

         /// <summary>
         /// 完成更新项下载之后开始安装所有的更新项的时候执行
         /// </summary>
         /// <param name="name">软件名称</param>
         /// <param name="percentage">进度</param>
         private void UpdateCallback(String name, int percentage)
         {
             if (Application.Current == null)
             {
                 return;
             }
             // true marks install progress, so the window can tell it apart from
             // DownloadCallback's download progress, which sends false.
             Object[] parms = new object[] { true, name, percentage };
             MainWindow curWindow = ((App)Application.Current).MainWnd;
             if (curWindow != null)
             {
                 RefreshProgressBarDelegate fn = curWindow.ProgressBarCallBack;
                 curWindow.Dispatcher.BeginInvoke(fn, parms);
             }    
         }

        /// <summary>
        /// 判断更新项是否为本程序自身的更新项（测试项除外）
        /// </summary>
        /// <param name="swItem"></param>
        /// <returns></returns>
         private bool CheckSelfSWItem(SwItem swItem)
         {
             // An item counts as the program's own only when its title equals the fixed string and
             // its name contains none of the three excluded markers.
             if (swItem.title == "BRIVERIA Live Update" && !swItem.name.Contains("test item")
                 && !swItem.name.Contains("测试") && !swItem.name.Contains("測試"))
             {
                 return true;

             }
             return false;
         }
        #endregion

         #region 更新BIOMEFI
         /// <summary>
         /// 开始更新BIOS UEFI线程
         /// </summary>
         public void StartUpdateBIOSUEFI()
         {
             // A previous thread reference is aborted before a new thread is started.
             // UpdateBIOSThreadProc clears the reference itself when it ends.
             if (m_updateBIOSThread != null)
             {
                 m_updateBIOSThread.Abort();
             }
             m_updateBIOSThread = new Thread(UpdateBIOSThreadProc);
             m_updateBIOSThread.Start();
         }

         /// <summary>
         /// 更新BIOS UEFI线程体
         /// </summary>
         private void UpdateBIOSThreadProc()
         {
             // On success, the system is shut down directly from this thread. On failure, a
             // recheck is queued on the UI thread.
             if (UpdateWrapper.UpdateBIOS_UEFI())
             {
                 SystemHelp.SystemPowerAction(PowerActions.Shutdown); //如果成功，就直接执行关机
             }
             else
             {
                 AfterUpdateBIOSFailDelegate fn = ReCheckAfterUpdateBIOSFail;
                 ((App)Application.Current).MainWnd.Dispatcher.BeginInvoke(fn);
             }
             m_updateBIOSThread = null;
         }

         /// <summary>
         /// 当UpdateBIOS失败之后，进行重新检查
         /// </summary>
         private void ReCheckAfterUpdateBIOSFail()
         {
             ((App)Application.Current).MainWnd.SelfEnabled(true);           
             // StartCheck(false) switches to the checking page, then any pending power dialog is
             // closed and its reference dropped.
             StartCheck(false);
             if (this.PowerDlg != null)
             {
                 this.PowerDlg.Close();
                 this.PowerDlg = null;
             }

             // timeEndPeriod(1) is the Win32 multimedia call that ends a 1 ms minimum timer
             // resolution period.
             Win32Natives.timeEndPeriod(1);
         }
         #endregion
    }
}
