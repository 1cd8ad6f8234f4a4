/*
 * Drives the large-layout updater window. It checks for upgradable items through UpdateWrapper on
 * worker threads, shows them in a checkable list, installs the selected ones with a live progress
 * bar, and edits the check and auto-install schedule. Worker threads never touch controls
 * directly: they either queue callbacks through the Dispatcher or post private window messages to
 * hwnd, and WndProc turns each message into the next UI step. Progress and item state are kept in
 * a settings key under HKEY_LOCAL_MACHINE and in an ItemRestore file, so after a reboot or
 * self-update GetUpdateList can restore the list and DoKeepUpdate can resume installing. Integer
 * registry values use int.MinValue as the marker for "absent", and times are stored as whole
 * seconds since App.ORIGINAL_DATETIME.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using LiveUpdate.Interop;
using Microsoft.Win32;
using Message = System.Windows.Forms.Message;

namespace LiveUpdate
{
    /// <summary>
    /// MainWindow_large.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow_large : Window
    {
        #region Class-level member variable(s)


        /// <summary>
        /// Text file holding the number of items selected for an install that includes the
        /// updater's own item. InstallUpdateButton_Click writes it, and WndProc reads and deletes
        /// it when a later load reports InvalidData while the native updater is still mid-install.
        /// </summary>
        private const string updateInfoTextPath = @"C:\ProgramData\BRIVERIA\BRIVERIA Live Update\updateInfo.txt";    // Used by Self-Update
        /// <summary>
        /// Folder of the self-update text file, created on demand just before the file is written.
        /// </summary>
        private const string updateInfoFolderPath = @"C:\ProgramData\BRIVERIA\BRIVERIA Live Update";                // Used by Self-Update

        /// <summary>
        /// Pixel width of a full progress bar. Every bar width is progressBarLength * percent / 100
        /// in integer arithmetic, so 50 percent gives 596.
        /// </summary>
        private const int progressBarLength = 1192;
        /// <summary>
        /// Number of SwItem slots in updateItems, derived from a native byte size rounded up to
        /// whole items. Some slots may be empty, which shows as a blank name.
        /// </summary>
        private int itemCount;
        /// <summary>
        /// Raw items from the native layer. Positions in this array are the item indexes stored in
        /// selectItemIndexList, in each checkbox's DataContext and in the dependency arrays.
        /// </summary>
        private SwItem[] updateItems;
        /// <summary>
        /// Bound collection behind ItemListView. RefreshItemLists rebuilds it from updateItems; the
        /// object itself is created once in CreateItemLists and reused.
        /// </summary>
        private UpdateItemList itemList;
        /// <summary>
        /// Committed selection, as updateItems positions. It can lag the checkboxes until
        /// SaveSelectedItems copies them in, and CheckSelectItems pushes it back out to discard
        /// edits.
        /// </summary>
        private List<int> selectItemIndexList = new List<int>();
        /// <summary>
        /// Worker that fetches upgradable items. RefreshAfterUpdate will not start another load
        /// while this one is alive.
        /// </summary>
        public Thread loadItemsThread;
        /// <summary>
        /// Worker that replays items restored from disk at startup, then signals WndProc so an
        /// interrupted install can resume.
        /// </summary>
        public Thread loadPreviousItemsThread;
        /// <summary>
        /// Worker running either a fresh install or a resumed one. Its liveness decides whether
        /// RefreshAfterUpdate and CancelInstallButton_Click act.
        /// </summary>
        public Thread updateThread;
        private Thread registerThread;      // for Advertisement register                
        private Thread advertisementCheckThread;
        /// <summary>
        /// Count of distinct items the native updater has reported installing so far. With
        /// selectItemCount it forms the "(n/m)" status text and the resumed progress bar.
        /// </summary>
        private int updateItemCount;
        /// <summary>
        /// Number of items in the current install. It is also the length of the buffer handed to
        /// UpdateWrapper.Update.
        /// </summary>
        private int selectItemCount;
        private bool isReleaseMode;
        /// <summary>
        /// Set by the worker once an install returns. RefreshAfterUpdate shows a finished status
        /// while it holds, and RefreshCountInfo clears it as soon as any item is selected again.
        /// </summary>
        private bool isUpdateFinish;
        /// <summary>
        /// Set by ActionAfterUpdate when the result carries the reboot flag, and exposed through
        /// NeedReboot.
        /// </summary>
        private bool needReboot;
        /// <summary>
        /// While true, ProgressBarCallBack stops moving the bar and the status text, so a cancelled
        /// install does not keep redrawing them.
        /// </summary>
        private bool isUpdateCancel;
        /// <summary>
        /// Current page, one of the PageFlags values. GoBackToPreviousPage returns to it.
        /// </summary>
        public int pageFlag;
        private bool hasInstalledTools;
        private bool isUpdating;
        /// <summary>
        /// List row currently drawn as highlighted, or -1. It is used to restore that row's colour
        /// on the next selection change, and it is kept on the same item when the list is
        /// re-sorted.
        /// </summary>
        private int lastSelectIndex = -1;
        public const string MUI_FILENAME = "Lang.ini";
        /// <summary>
        /// Localised string table taken from the App in Init. Every visible text goes through it.
        /// </summary>
        private MUI.MUIString mui;
        private int retryCount;
        /// <summary>
        /// Seconds since App.ORIGINAL_DATETIME of the last successful check, mirrored in the
        /// LastCheckTime registry value.
        /// </summary>
        private int lastCheckTimeValue;
        /// <summary>
        /// Index chosen in the critical-update combo box. SetCriticalNotice shows the notice only
        /// while this is zero.
        /// </summary>
        private int criticalUpdateValue;
        private int recommendedUpdateValue;
        /// <summary>
        /// True when the loaded list contains the updater's own item. OKButton_Click and
        /// InstallUpdateButton_Click treat that case specially.
        /// </summary>
        private bool selfUpdateExist;
        /// <summary>
        /// Ordinal of the item currently downloading. It starts at 1 and ProgressBarCallBack raises
        /// it each time the reported name changes.
        /// </summary>
        private int downloadItemCount = 1;
        /// <summary>
        /// Last download name seen by ProgressBarCallBack. GridViewColumnHeader_Click also stores
        /// the highlighted row's name here to find that row again after a sort.
        /// </summary>
        private string previousName = "";
        private string updateStr = "";
        private string downloadStr = "";
        /// <summary>
        /// Name of the self-update item found by RefreshItemLists. WndProc and OKButton_Click look
        /// this name up in itemList to see whether the item is checked.
        /// </summary>
        private string selfUpdateString = "";
        /// <summary>
        /// Schedule settings mirrored from the Frequency, Day and Time registry values, exposed as
        /// plain ints through the getters above.
        /// </summary>
        private Frequency frequency;
        private Day day;
        private Time time;
        /// <summary>
        /// False when a resumed install cannot read UpdateCount or SelectCount. ProgressBarCallBack
        /// then shows item names without "(n/m)" and a fixed bar width.
        /// </summary>
        private bool isValueExist = true;
        //for consumer version
        private uint WM_SHOWALUWINDOW;     
        //for consumer version                       
        private uint WM_APP_SHUTDOWN;                     
        // For System Power Broadcast                                                                               
        private int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// Suspend and resume-from-suspend event codes, as carried in wParam of WM_POWERBROADCAST.
        /// </summary>
        private int PBT_APMSUSPEND = 0x0004;
        private int PBT_APMRESUMESUSPEND = 0x0007;
        // For Screen Resolution Change                             
        private int WM_DISPLAYCHANGE = 0x7E;
        // For Message Process
        private IntPtr hwnd;
        /// <summary>
        /// Private message ids posted by the worker threads to hwnd. WndProc dispatches on them,
        /// and each worker puts its result code in wParam.
        /// </summary>
        private const int WM_LOADITEMSTHREADOVER = 1124;
        private const int WM_UPDATETHREADOVER = 1224;
        private const int WM_KEEPUPDATETHREADOVER = 1324;
        private const int WM_LOADPREVIOUSITEMSTHREADOVER = 1424;
        /// <summary>
        /// Single log window instance. CheckLogsHyperLink_Click creates a new one once the previous
        /// one has closed.
        /// </summary>
        public LogWindow_large logWindow;
        private bool isSpecialUpdate;
        // We need a reference of MsgWindow in order to log the message in logWindow
        private ErrorMsg_large msgRef;
        /// <summary>
        /// Records that RefreshMainPage ran while the window was disabled behind an error message,
        /// so RecoveryFromErrorMessage re-enables the page links afterwards.
        /// </summary>
        private bool needEnableLink = false;
        private bool testValue = true;

        #endregion
        #region Constructor(s)

        /// <summary>
        /// Builds the window for release or test item lists. isReleaseMode must be set before Init,
        /// because Init shows the debug text block only in test mode and the item loaders pass the
        /// mode to UpdateWrapper.
        /// </summary>
        public MainWindow_large(bool isRelease)
        {
            isReleaseMode = isRelease;
            Init();
            // The registration banner is shown only while UpdateWrapper reports the product as
            // unregistered. RefreshAfterRegister repeats this test after a registration attempt.
            if (UpdateWrapper.IsRegistered())
            {
                RegisterCan.Visibility = Visibility.Hidden;
            }
            else
            {
                RegisterCan.Visibility = Visibility.Visible;
            }

            // When no install is in progress, the progress area and install buttons are hidden. An
            // install being resumed keeps them for DoKeepUpdate.
            if (!UpdateWrapper.IsUpdating())
            {
                SetLoadingState(false);
            }
        }

        #endregion
        #region Public subroutine(s)

        /// <summary>
        /// Reports zeros rather than failing when called before CreateItemLists has built the list.
        /// </summary>
        public void GetCriticalAndRecommendedCount(ref int criticalCount, ref int recommendedCount)
        {
            if (itemList != null)
            {
                criticalCount = itemList.GetCriticalCount();
                recommendedCount = itemList.GetRecommendedCount();
            }
            else
            {
                criticalCount = 0;
                recommendedCount = 0;
            }
        }
        public Boolean IsSpecialUpdate()
        {
            return isSpecialUpdate;
        }
        public void SetSpecialUpdate(Boolean isSpecial)
        {
            isSpecialUpdate = isSpecial;
        }
        public int GetRetryCount()
        {
            return retryCount;
        }
        public int GetLastCheckTimeValue()
        {
            return lastCheckTimeValue;
        }
        public int GetCriticalUpdateValue()
        {
            return criticalUpdateValue;
        }
        public int GetRecommendedUpdateValue()
        {
            return recommendedUpdateValue;
        }
        public int GetFrequency()
        {
            return (int)frequency;
        }
        public int GetDayValue()
        {
            return (int)day;
        }
        public int GetTimeValue()
        {
            return (int)time;
        }
        public Boolean NeedReboot()
        {
            return needReboot;
        }
        public Boolean HasInstalled()
        {
            return hasInstalledTools;
        }
        public Boolean IsUpdating()
        {
            return isUpdating;
        }
        //********** consumer
        public void ShowMainWindow()
        {
            // Restores the window at its large-layout size scaled by the App's DPI ratio; at a
            // ratio of 1.25, 2000 x 1388 becomes 2500 x 1735. It does nothing in metro mode, and
            // nothing before MainWindow_Loaded has set mainWindowLoaded, so early requests are
            // dropped rather than queued.
            if (UpdateWrapper.IsMetroMode())
            {
                return;
            }

            if (!((App)System.Windows.Application.Current).mainWindowLoaded)
            {
                return;
            }
            this.Width = 2000 * ((App)System.Windows.Application.Current).DpiRate;
            this.Height = 1388 * ((App)System.Windows.Application.Current).DpiRate;
            this.Show();
            this.WindowState = WindowState.Normal;
        }

        #endregion
        #region Inherited subroutine(s) - CLR, Framework

        /// <summary>
        /// Runs once the window has a native handle. Hooking WndProc and saving hwnd here is what
        /// lets worker threads post completion messages, which is why LoadPreviousItems polls hwnd.
        /// The two named messages are registered through Win32Natives and matched in WndProc, and
        /// mainWindowLoaded then allows ShowMainWindow to act.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e) 
        {
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            source.AddHook(WndProc);
            hwnd = source.Handle;

            WM_SHOWALUWINDOW = Win32Natives.RegisterAdvancedMessage(hwnd, "Show BRIVERIA LiveUpdate Window Message");
            WM_APP_SHUTDOWN = Win32Natives.RegisterAdvancedMessage(hwnd, "Shutdown BRIVERIA LiveUpdate Window Message");

            ((App)System.Windows.Application.Current).mainWindowLoaded = true;
        }
        /// <summary>
        /// Window-message hook on the UI thread, where every worker result lands. Branches are
        /// tested in order and wParam carries the worker's result code or a command value. The
        /// handler never sets handled and returns zero, so default processing still sees every
        /// message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // A load has finished. The list, checkboxes, install button and main page are rebuilt
            // from the updateItems and itemCount that LoadItemsThreadStart filled before posting.
            if (msg == WM_LOADITEMSTHREADOVER)    
            {
                RefreshItemLists();
                EnableCheckBox();
                SetInstallButtonState();
                RefreshMainPage();
                // For these two result codes the fresh list is saved to the ItemRestore file
                // together with TotalItemCount, so the next start can restore it in GetUpdateList.
                // The check time is then stored as whole seconds since App.ORIGINAL_DATETIME, and
                // the App renews its task schedule.
                if ((int)wParam == 1||(int)wParam==16)
                {
                    ItemRestore itemRestore = new ItemRestore(FileMode.Create,false);
                    if (itemRestore != null)
                    {
                        itemRestore.RecordItems(updateItems, itemCount);
                        itemRestore.Complete();
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", itemCount);
                    }
                    TimeSpan timeSpan = DateTime.Now - App.ORIGINAL_DATETIME;                      
                    lastCheckTimeValue = (int)timeSpan.TotalSeconds;                               
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", lastCheckTimeValue);                  
                    ((App)System.Windows.Application.Current).SetTaskSchedule();
                }
                // Success, the two codes above and any unlisted code return to the main page. The
                // listed errors show a localised message and re-enable both check buttons so the
                // user can retry.
                switch ((uint)(int)wParam)
                {
                    case 1:  
                    case 16:
                    case (uint)ResultEnum.Success:
                        GoToMainPage();
                        break;
                    case (uint)ResultEnum.Insufficient_Buffer:
                        ShowErrorMessage(mui.GetString("ID_Error_Insufficient_Buffer"));
                        CheckUpdateAtOnceButton.IsEnabled = true;
                        CheckUpdateButton.IsEnabled = true;
                        break;
                    case (uint)ResultEnum.Fail_Connect_Server:
                        ShowErrorMessage(mui.GetString("ID_Error_Fail_Connect_Sever"));                  
                        CheckUpdateAtOnceButton.IsEnabled = true;
                        CheckUpdateButton.IsEnabled = true;
                        break;
                    // InvalidData while the native updater is still mid-install: the count saved
                    // before a self-update install is moved into the progress values (UpdateCount
                    // 1, SelectCount from the file), and the install resumes through DoKeepUpdate.
                    // Otherwise the user is told the previous install is incomplete.
                    case (uint)ResultEnum.InvalidData:                        
                        if (UpdateWrapper.IsUpdating())
                        {
                            if (File.Exists(updateInfoTextPath))
                            {
                                using (StreamReader sr = new StreamReader(updateInfoTextPath))
                                {
                                    string line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", 1);
                                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", Int32.Parse(line));
                                    }
                                }
                                // Deleting the file makes the handoff one-shot, so a later load
                                // cannot reuse a stale count.
                                File.Delete(updateInfoTextPath);
                            }
                            DoKeepUpdate();
                        }
                        else
                        {
                            ShowErrorMessage(mui.GetString("ID_Error_Incomplete_Update"));                  
                            CheckUpdateAtOnceButton.IsEnabled = true;
                            CheckUpdateButton.IsEnabled = true;
                        }
                        break;
                    case (uint)ResultEnum.NoSpace:
                        ShowErrorMessage(mui.GetString("ID_Error_Diskfull"));      
                        CheckUpdateAtOnceButton.IsEnabled = true;
                        CheckUpdateButton.IsEnabled = true;
                        break;
                    default:
                        GoToMainPage();
                        break;
                }
                // A deferred auto-install request is served once, after the list it depends on has
                // been loaded.
                if (((App)System.Windows.Application.Current).needInstall)                                                        
                {                                                                                                                 
                    ((App)System.Windows.Application.Current).CheckAutoInstall(false);                                             
                    ((App)System.Windows.Application.Current).needInstall = false;                                            
                }       
            }
            else if (msg == WM_LOADPREVIOUSITEMSTHREADOVER)    // If msg = WM_LOADPREVIOUSITEMSTHREADOVER        
            {   
                // LoadPreviousItems has already shown the restored items. If the native updater
                // still reports an install in progress, that install is resumed here.
                if (UpdateWrapper.IsUpdating())
                    {
                        DoKeepUpdate();
                    }               
            }                       
            else if (msg == WM_UPDATETHREADOVER || msg == WM_KEEPUPDATETHREADOVER)   
            {
                // An install has ended, fresh or resumed. wParam is the native result: values
                // below ResultEnum.Fail count as success and may carry action flags. A flag is
                // tested with (result | flag) == result, which holds only when every bit of the
                // flag is set in the result.
                uint updateResult = (uint)wParam;  
                Boolean containSelfUpdate = false;
                // Whether the checked items included the updater's own item decides below whether
                // the item list must survive a restart.
                foreach( UpdateItem eachItem in itemList)
                {
                    if(eachItem.Name == selfUpdateString)
                    {
                        containSelfUpdate = eachItem.FirstColumn.IsChecked == true;
                        break;
                    }
                }

                if (updateResult < (uint)ResultEnum.Fail)
                {
                    // Before a reboot, a shutdown or a self-update, RebootOrShutdown is set to 0
                    // and the item list is recorded. On the next start GetUpdateList sees the
                    // marker, revalidates the restored items and deletes the marker.
                    if ((updateResult|(uint)UpdateAction.ActionReboot) == updateResult||(updateResult|(uint)UpdateAction.ActionShutdown) == updateResult|| containSelfUpdate) 
                    {
                        
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RebootOrShutdown", 0);
                        ItemRestore itemRestore = new ItemRestore(FileMode.Create, true);
                        if (itemRestore != null)
                        {
                            itemRestore.RecordItems(updateItems, itemCount);
                            itemRestore.Complete();
                        }
                    }
                }   
                // for consumer version
                if ((updateResult) < (uint)ResultEnum.Fail && (((uint)updateResult|(uint) UpdateAction.ActionReboot) == (uint)updateResult))                        
                {
                    // Reboot requested. In metro mode the window hides and the App shows the power
                    // dialog after a delay of 600000. Otherwise the dialog opens now, unless a
                    // window with the power dialog's title already exists.
                    ShowMainWindow();
                    if (UpdateWrapper.IsMetroMode())
                    {
                        CloseButton_Click(null, null);
                        double delayTime = 10 * 60 * 1000;
                        ((App)System.Windows.Application.Current).DelayShowPowerDlg(delayTime, PowerCtrlMode.Reboot);
                    }
                    else
                    {
                        IntPtr oldPowerCtrlDlgHandle = Win32Natives.FindWindow(null, "ALUPowerCtrlDlg");     
                        if (oldPowerCtrlDlgHandle == IntPtr.Zero)
                        {
                            PowerCtrlDlg_large powerCtrlDlg = new PowerCtrlDlg_large(this, PowerCtrlMode.Reboot);
                            powerCtrlDlg.ShowDialog();
                        } 
                    }
                    
                }
                // for consumer version
                else if ((updateResult < (uint)ResultEnum.Fail) && (((uint)updateResult|(uint) UpdateAction.ActionShutdown) == (uint)updateResult))               
                {
                    // Shutdown requested, handled the same way as a reboot but in shutdown mode.
                    ShowMainWindow();
                    if (UpdateWrapper.IsMetroMode())
                    {
                        CloseButton_Click(null, null);
                        double delayTime = 10 * 60 * 1000;
                        ((App)System.Windows.Application.Current).DelayShowPowerDlg(delayTime, PowerCtrlMode.Shutdown); 
                    }
                    else
                    {
                        IntPtr oldPowerCtrlDlgHandle = Win32Natives.FindWindow(null, "ALUPowerCtrlDlg");
                        if (oldPowerCtrlDlgHandle == IntPtr.Zero)
                        {
                            PowerCtrlDlg_large powerCtrlDlg = new PowerCtrlDlg_large(this, PowerCtrlMode.Shutdown);
                            powerCtrlDlg.ShowDialog();
                        }
                    }
                }
                else
                {                                                                                          
                    // Without a reboot or shutdown flag, the success, no-item and
                    // unsupported-device results show a tip, queue a forced list reload through
                    // the Dispatcher, and clear the per-install registry values.
                    switch (updateResult)
                    {
                        case (uint)ResultEnum.Success:
                        case (uint)ResultEnum.No_Available_Item:
                        case (uint)ResultEnum.Fail_Device_Not_Support:
                            {
                                ShowMainWindow();
                                ShowErrorMessage(mui.GetString("ID_ERROR_TIP"));
                                object[] args = { true };
                                RefreshAfterUpdateDelegate refreshAfterUpdate = new RefreshAfterUpdateDelegate(RefreshAfterUpdate);
                                // BeginInvoke queues the reload behind this message instead of
                                // running it inside the hook. forceRefresh true lets the reload
                                // start even while updateThread still reports alive.
                                this.Dispatcher.BeginInvoke(refreshAfterUpdate, args);
                                DeleteTempRegValue();
                                break;
                            }
                        // Both connection failures show the same internet-connection message and
                        // then reload the list the same way.
                        case (uint)ResultEnum.Fail_Connect_Internet:
                            ShowMainWindow();
                            ShowErrorMessage(mui.GetString("ID_Error_Fail_Connect_Internet"));
                            {
                                object[] args = { true };
                                RefreshAfterUpdateDelegate refreshAfterUpdate = new RefreshAfterUpdateDelegate(RefreshAfterUpdate);
                                this.Dispatcher.BeginInvoke(refreshAfterUpdate, args);
                                DeleteTempRegValue();
                                break;
                            }
                        case (uint)ResultEnum.Fail_Connect_Server:
                            ShowMainWindow();
                            ShowErrorMessage(mui.GetString("ID_Error_Fail_Connect_Internet"));
                            {
                                object[] args = { true };
                                RefreshAfterUpdateDelegate refreshAfterUpdate = new RefreshAfterUpdateDelegate(RefreshAfterUpdate);
                                this.Dispatcher.BeginInvoke(refreshAfterUpdate, args);
                                DeleteTempRegValue();
                                break;
                            }
                        default:
                            // Any other result reloads the list and stamps LastInstallTime in
                            // seconds since App.ORIGINAL_DATETIME. When the self-update flag is
                            // set, only the temporary registry values are cleared.
                            if ((updateResult|(uint)UpdateAction.ActionSelfUpdate) != (uint)updateResult)  
                            {
                                object[] args = { true };
                                RefreshAfterUpdateDelegate refreshAfterUpdate = new RefreshAfterUpdateDelegate(RefreshAfterUpdate);
                                this.Dispatcher.BeginInvoke(refreshAfterUpdate, args);
                                TimeSpan timeSpan = DateTime.Now - App.ORIGINAL_DATETIME;                                                                
                                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastInstallTime", (int)timeSpan.TotalSeconds);
                            }
                            DeleteTempRegValue();
                            break;
                    }
                }
                // Cleared for every install result, so IsUpdating reports false from here on.
                isUpdating = false;
            }
            else if(msg == WM_KEEPUPDATETHREADOVER)
            {
                isValueExist = true;
                App myApp = (App)System.Windows.Application.Current;                       
                myApp.ShowAutoInstallMsg();                                                               
            }
            else if( msg == WM_SHOWALUWINDOW)  
            {
                // Named show-window message. wParam selects one of three actions: show the window;
                // show it and open the deferred power dialog in the App's delayPowerMode; or, for
                // any other value, hide the window to the notification area.
                if ((int)wParam == (uint)AL_CUSTOM_MESSAGE.SHOW_ALU_MAIN_WINDOW)
                {
                    ShowMainWindow();
                }
                else if ((int)wParam == (uint)AL_CUSTOM_MESSAGE.DELAY_POWER_DIALOG)
                {
                    ShowMainWindow();
                    //Check whether old powerCtrlDlg is shown
                    IntPtr oldPowerCtrlDlgHandle = Win32Natives.FindWindow(null, "ALUPowerCtrlDlg");
                    if (oldPowerCtrlDlgHandle == IntPtr.Zero)
                    {
                        PowerCtrlDlg_large powerCtrlDlg = new PowerCtrlDlg_large(this, ((App)System.Windows.Application.Current).delayPowerMode);
                        powerCtrlDlg.ShowDialog();
                    }
                }
                else                                                                                    
                {
                    CloseButton_Click(null, null);
                }
            }
            else if (msg == WM_POWERBROADCAST)             
            {
                // Only the suspend and resume events are acted on; other power events fall through
                // to the zero return.
                if ((int)wParam == this.PBT_APMSUSPEND)
                {
                    // System has been suspended.
                    // When system enter sleep mode, the UI need to be closed                      
                    if (this.Visibility == Visibility.Visible && this.WindowState == WindowState.Normal)
                    {
                        CloseButton_Click(null, null);
                    }
                    // Stop the timer during the suspend                                      
                    ((App)System.Windows.Application.Current).StopTimers();                      
                }
                else if((int)wParam == this.PBT_APMRESUMESUSPEND)    
                {
                    // System has resumed.                                                 
                   ((App)System.Windows.Application.Current).RestartTimers();
                }
            }
            else if(msg == (int)MyApp.MsgAutoCheck)    
            {
                // Scheduled check. It is ignored while the native updater is installing, and
                // wParam 1 suppresses error pop-ups for this run.
                if (!UpdateWrapper.IsUpdating())
                {
                    ((App)System.Windows.Application.Current).hideErrorMsg = (wParam.ToInt32() == 1);
                    CheckUpdateButton_Click(null,null);                    
                }
            }   
            else if(msg == (int)MyApp.MsgAutoInstall)   
            {                                                                            
                // Scheduled auto-install, under the same guard. It hides the UI and asks the App
                // to decide what to install.
                if (!UpdateWrapper.IsUpdating())                                           
                {          
                    ((App)System.Windows.Application.Current).hideErrorMsg = (wParam.ToInt32() == 1);
                    ((App)System.Windows.Application.Current).hideUI = true;                         
                    ((App)System.Windows.Application.Current).SecondTimeNotContinue = false;    
                    ((App)System.Windows.Application.Current).CheckAutoInstall(true);            
                }                                                                                                                      
            }  
            else if (msg == WM_DISPLAYCHANGE)
            {
                // A resolution change lets the App pick the layout that fits the new screen size.
                WndSize screenSize = ((App)System.Windows.Application.Current).IsLargeResolution();
                ((App)System.Windows.Application.Current).SwitchUILayout(screenSize);           
            }
            else if (msg == WM_APP_SHUTDOWN)
            {
                ((App)System.Windows.Application.Current).QuitProcess();
            }      
            // Zero with handled left false means the default window procedure still sees every
            // message.
            return IntPtr.Zero;
        }

        #endregion
        #region Private(?) subroutine(s)

        /// <summary>
        /// Puts the window into the installing state after a restart and restarts the native
        /// install, restoring the bar from the persisted counts. For example, UpdateCount 3 and
        /// SelectCount 4 give 3 * 100 / 4 = 75 percent, so the bar is 1192 * 75 / 100 = 894 pixels
        /// wide.
        /// </summary>
        private void DoKeepUpdate()
        {
            isValueExist = true;
            isUpdating = true;
            GoToMainPage();
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            MainPageCanvas.Visibility = Visibility.Visible;
            NoUpdateCan.Visibility = Visibility.Hidden;
            CheckingCan.Visibility = Visibility.Hidden;
            WorkingCan.Visibility = Visibility.Visible;
            ProgressBarCanvas.Visibility = Visibility.Visible;
            SetCriticalNotice(true);
            UpdateSettingButton.IsEnabled = false;
            CheckLogsHyperlink.IsEnabled = false;
            CriticalLabel.IsEnabled = false;
            OptionLabel.IsEnabled = false;
            // The release/test mode saved by SaveRunningMode before a self-update is read back
            // once here and then deleted.
            isReleaseMode = GetRunningMode();
            SetLoadingState(true);

            // These counts were written by InstallUpdateButton_Click and advanced by
            // UpdateCallback before the interruption.
            updateItemCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", int.MinValue);  
            selectItemCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", int.MinValue);
            if (updateItemCount == Int32.MinValue || selectItemCount == Int32.MinValue) 
            {
                // In the beginning, you can not know which item will be installed 
                // user may add item in the won't be checked item list during keep-updating
                isValueExist = false;
            }
            int progressbarPrice = updateItemCount * 100 / selectItemCount;
            LoadingBarImage.Width = progressBarLength * progressbarPrice / 100;

            // KeepUpdateThreadStart runs the resumed install and posts WM_KEEPUPDATETHREADOVER
            // when it returns.
            updateThread = new Thread(KeepUpdateThreadStart);
            updateThread.Start();
        }
        /// <summary>
        /// Creates the XAML controls, then fills them in an order each step relies on. Strings need
        /// mui; the combo boxes need their localised items before CheckRegistryValues selects
        /// indexes; the list must exist before GetUpdateList restores into it and before
        /// RefreshMainPage counts it.
        /// </summary>
        private void Init()
        {
            InitializeComponent();
            mui = ((App)System.Windows.Application.Current).MUI;
            updateStr = mui.GetString("ID_Status_Update");
            downloadStr = mui.GetString("ID_Status_Download");
            if (isReleaseMode)
            {
                DebugTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                DebugTextBlock.Visibility = Visibility.Visible;
            }
            
            SetListDataBinding();
            CreateItemLists();
            SetMultiLanguage();
            CheckRegistryValues();
            GetUpdateList();
            RefreshMainPage();
            GoToMainPage();
            // Add event handler for item GirdView
            ItemListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(TitleListView_DragDelta), true);
            // These handlers are registered with handledEventsToo set to true, so they run even
            // when a control inside the list has already handled the event.
            ItemListView.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(ItemListView_SelectionChanged), true);
            ItemListView.AddHandler(KeyDownEvent, new KeyEventHandler(ItemListView_KeyDown), true);
        }

        /// <summary>
        /// Loads the settings into fields and combo boxes. It writes defaults for the whole key
        /// when the key is missing, and writes a default for any single value that is absent.
        /// Stored enum values map to fixed combo-box positions; an unknown value keeps its raw enum
        /// in the field but selects the default entry.
        /// </summary>
        public void CheckRegistryValues()
        {
            // if there is no 'BRIVERIA Live Update' folder, create and save default value
            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update") == null)
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Critical_Update", 0);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Recommended_Update", 0);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Frequency", (int)Frequency.Every2Weeks);                  
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Day", (int)Day.EveryDay);                      
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Time", (int)Time.Twelve);                     
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
            }
            // A missing RetryCount becomes 0 in both the field and the registry.
            retryCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", int.MinValue);
            if (retryCount == Int32.MinValue)
            {
                retryCount = 0;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
            }
            criticalUpdateValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Critical_Update", int.MinValue);
            if (criticalUpdateValue == Int32.MinValue)
            {
                criticalUpdateValue = 0;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Critical_Update", 0);
            }
            else
            {
                // The stored value is used directly as the combo-box index; the recommended
                // setting below is handled the same way.
                CriticalUpdateComboBox.SelectedIndex = criticalUpdateValue;
            } 
            recommendedUpdateValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Recommended_Update", int.MinValue);
            if (recommendedUpdateValue == Int32.MinValue)
            {
                recommendedUpdateValue = 0;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Recommended_Update", 0);
            }
            else
            {
                RecommendedUpdateComboBox.SelectedIndex = recommendedUpdateValue;
            }

            int val = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Frequency", int.MinValue);
            // A frequency that is absent, or nonzero and below 86400, is replaced by Every2Weeks
            // and written back. For example, a stored 3600 is reset, while 0 and values of 86400
            // or more are kept.
            if (val == Int32.MinValue||(val<86400&&val!=0))
            {
                frequency = Frequency.Every2Weeks;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Frequency", (int)frequency);
            }
            else
            {
                frequency = (Frequency)val;
                switch (frequency)
                {
                    case Frequency.EveryDay:                                            
                        CheckUpdateComboBox.SelectedIndex = 0;
                        break;                                                          
                    case Frequency.Every3Days:
                        CheckUpdateComboBox.SelectedIndex = 1;
                        break;                                                          
                    case Frequency.EveryWeek:                                           
                        CheckUpdateComboBox.SelectedIndex = 2;
                        break;                                                          
                    case Frequency.Every2Weeks:                                          
                        CheckUpdateComboBox.SelectedIndex = 3;
                        break;                                                          
                    case Frequency.EveryMonth:                                          
                        CheckUpdateComboBox.SelectedIndex = 4;                          
                        break;                                                          
                    case Frequency.Every2Months:                                        
                        CheckUpdateComboBox.SelectedIndex = 5;
                        break;
                    case Frequency.None:
                        CheckUpdateComboBox.SelectedIndex = 6;
                        break;
                    // Any other value keeps its raw enum in frequency but shows the fourth entry.
                    default:
                        CheckUpdateComboBox.SelectedIndex = 3;
                        break;
                }
            }

            // Unlike the other values, a missing LastCheckTime stays int.MinValue and is not
            // written back.
            lastCheckTimeValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", int.MinValue);
            int val2 = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Day", int.MinValue);
            if (val2 == Int32.MinValue)
            {
                day = Day.EveryDay;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Day", (int)day);
            }
            else
            {
                day = (Day)val2;
                switch (day)
                {
                    case Day.EveryDay:                                                  
                        InstallDateComboBox.SelectedIndex = 0;
                        break;                                                          
                    case Day.EverySunday:                                               
                        InstallDateComboBox.SelectedIndex = 1;
                        break;                                                          
                    case Day.EveryMonday:                                               
                        InstallDateComboBox.SelectedIndex = 2;
                        break;                                                          
                    case Day.EveryTuesday:                                              
                        InstallDateComboBox.SelectedIndex = 3;
                        break;                                                          
                    case Day.EveryWednesday:                                            
                        InstallDateComboBox.SelectedIndex = 4;
                        break;                                                          
                    case Day.EveryThursday:                                             
                        InstallDateComboBox.SelectedIndex = 5;
                        break;                                                          
                    case Day.EveryFriday:                                               
                        InstallDateComboBox.SelectedIndex = 6;
                        break;                                                          
                    case Day.EverySaturday:                                             
                        InstallDateComboBox.SelectedIndex = 7;
                        break;
                    // Unknown day values select the first entry.
                    default:
                        InstallDateComboBox.SelectedIndex = 0;
                        break;
                }
            }

            int val3 = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Time", int.MinValue);
            if (val3 == Int32.MinValue)
            {
                time = Time.Twelve;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Time", (int)time);
            }
            else
            {
                time = (Time)val3;
                switch (time)
                {
                    case Time.Zero:                                  
                        InstallTimeComboBox.SelectedIndex = 0;
                        break;                                       
                    case Time.One:                                   
                        InstallTimeComboBox.SelectedIndex = 1;
                        break;                                       
                    case Time.Two:                                   
                        InstallTimeComboBox.SelectedIndex = 2;
                        break;                                       
                    case Time.Three:                                 
                        InstallTimeComboBox.SelectedIndex = 3;
                        break;                                       
                    case Time.Four:                                  
                        InstallTimeComboBox.SelectedIndex = 4;
                        break;                                       
                    case Time.Five:                                  
                        InstallTimeComboBox.SelectedIndex = 5;
                        break;                                       
                    case Time.Six:                                   
                        InstallTimeComboBox.SelectedIndex = 6;
                        break;                                       
                    case Time.Seven:                                 
                        InstallTimeComboBox.SelectedIndex = 7;
                        break;                                       
                    case Time.Eight:                                 
                        InstallTimeComboBox.SelectedIndex = 8;
                        break;                                       
                    case Time.Nine:                                  
                        InstallTimeComboBox.SelectedIndex = 9;
                        break;                                       
                    case Time.Ten:                                   
                        InstallTimeComboBox.SelectedIndex = 10;
                        break;                                       
                    case Time.Eleven:                                
                        InstallTimeComboBox.SelectedIndex = 11;
                        break;                                       
                    case Time.Twelve:                                
                        InstallTimeComboBox.SelectedIndex = 12;
                        break;                                       
                    case Time.Thirteen:                              
                        InstallTimeComboBox.SelectedIndex = 13;
                        break;                                       
                    case Time.Fourteen:                              
                        InstallTimeComboBox.SelectedIndex = 14;
                        break;                                       
                    case Time.Fifteen:                               
                        InstallTimeComboBox.SelectedIndex = 15;
                        break;                                       
                    case Time.Sixteen:                               
                        InstallTimeComboBox.SelectedIndex = 16;
                        break;                                       
                    case Time.Seventeen:                             
                        InstallTimeComboBox.SelectedIndex = 17;
                        break;                                       
                    case Time.Eighteen:                              
                        InstallTimeComboBox.SelectedIndex = 18;
                        break;                                           
                    case Time.Nineteen:                                  
                        InstallTimeComboBox.SelectedIndex = 19;
                        break;                                           
                    case Time.Twenty:                                    
                        InstallTimeComboBox.SelectedIndex = 20;
                        break;                                           
                    case Time.TwentyOne:                                 
                        InstallTimeComboBox.SelectedIndex = 21;
                        break;                                           
                    case Time.TwentyTwo:                                 
                        InstallTimeComboBox.SelectedIndex = 22;
                        break;                                           
                    case Time.TwentyThree:                               
                        InstallTimeComboBox.SelectedIndex = 23;
                        break;
                    // Unknown hour values select the entry at index 12.
                    default:
                        InstallTimeComboBox.SelectedIndex = 12;
                        break;
                }
            }
        }
        /// <summary>
        /// Re-reads RetryCount and resets it to 0 when it is absent or outside 0 to 3; a stored 5
        /// becomes 0. Nothing happens when the settings key is missing.
        /// </summary>
        public void CheckRetryCount()
        {
            if (Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update") != null)
            {
                retryCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", int.MinValue);
                if (retryCount == Int32.MinValue || retryCount > 3 || retryCount < 0)
                {
                    retryCount = 0;
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
                }
            }
        }

        /// <summary>
        /// Restores the last known item list at construction. A restore happens only when
        /// TotalItemCount is positive and equals the count stored in the ItemRestore file; on a
        /// mismatch the file's count is adopted and nothing is restored. The second ItemRestore
        /// argument follows whether the native updater is mid-install.
        /// </summary>
        private void GetUpdateList()
        {
            //Check if item count already got, if not, then call LoadItem to get new item list
            itemCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", int.MinValue);
            if (itemCount == Int32.MinValue || itemCount <= 0)
            {
                return;
            }
            ItemRestore itemRestore;
            if (UpdateWrapper.IsUpdating())
            {
                itemRestore = new ItemRestore(FileMode.OpenOrCreate, true);
            }
            else
            {
                itemRestore = new ItemRestore(FileMode.OpenOrCreate, false);
            }
            if (itemRestore != null)
            {
                if (itemCount != itemRestore.GetItemCount())
                {
                    itemCount = itemRestore.GetItemCount();
                    itemRestore.Complete();
                    return;
                }
                else
                {
                    itemRestore.RestoreItems(ref updateItems, itemCount);
                }

                if (updateItems != null)
                {
                    // RebootOrShutdown 0 is the marker WndProc writes before a reboot, shutdown or
                    // self-update. The restored items are then revalidated by the native layer,
                    // and the marker is removed so this happens once.
                    Int32 rebootOrShutdown = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RebootOrShutdown", int.MinValue);
                    if (rebootOrShutdown == 0)
                    {
                        Int32 bufferSize = Marshal.SizeOf(typeof(SwItem));
                        Int32 totalBufferSize = bufferSize * itemCount;
                        UInt32 updateResult = UpdateWrapper.ValidateUpgradableItems(updateItems, ref totalBufferSize);
                        // The count is recomputed from the returned byte size, rounding a partial
                        // item up; for instance, 250 bytes with 100-byte items gives 3. The
                        // rewrite of the list and TotalItemCount is skipped only when the result
                        // is 1 while an install is still running.
                        if (updateResult != 1 || !UpdateWrapper.IsUpdating())
                        {
                            if (totalBufferSize % bufferSize == 0)
                            {
                                itemCount = totalBufferSize / bufferSize;
                            }
                            else
                            {
                                itemCount = (totalBufferSize / bufferSize) + 1;
                            }
                            itemRestore.RecordItems(updateItems, itemCount);
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", itemCount);
                        }
                        RegistryKey pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
                        if (pRegKey != null)
                        {
                            pRegKey.DeleteValue("RebootOrShutdown");
                        }
                    }
                    // The UI refresh and the resume signal run on a worker, so the constructor
                    // does not have to wait for the window handle.
                    loadPreviousItemsThread = new Thread(LoadPreviousItems);
                    loadPreviousItemsThread.Start();
                }
                itemRestore.Complete();
            }
        }
        /// <summary>
        /// Rebuilds the UI from the restored items synchronously on the UI thread, then posts
        /// WM_LOADPREVIOUSITEMSTHREADOVER so WndProc can resume any interrupted install.
        /// </summary>
        private void LoadPreviousItems()
        {
            RefreshAfterLoadDelegate cb = new RefreshAfterLoadDelegate(RefreshAfterLoadItems);
            // Because originally the updateItems is empty, we have restored the updateItems from file, so we need restore the item list
            this.Dispatcher.Invoke(cb, null);
            // The message is only seen once the Loaded handler has hooked WndProc and set hwnd,
            // which can come after the restore at startup, so this waits for it.
            while (hwnd == IntPtr.Zero)
            {
                Thread.Sleep(100);
            }
            Message msg = Message.Create(hwnd, WM_LOADPREVIOUSITEMSTHREADOVER, new IntPtr(0), new IntPtr(0));
            Win32Natives.PostMessage(msg.HWnd, msg.Msg, msg.WParam, msg.LParam);
        }
        /// <summary>
        /// Applies localised strings to every control, builds the hour list, and right-aligns the
        /// two check buttons once their text width is known.
        /// </summary>
        private void SetMultiLanguage()
        {
            SettingToolTipTextBlock.Text = mui.GetString("ID_Setting");
            MinimizeToolTipTextBlock.Text = mui.GetString("ID_Minimize");
            CloseToolTipTextBlock.Text = mui.GetString("ID_Close");
            CriticalNotice.Text = mui.GetString("ID_Critical_Notice");
            //MainPage
            //With Updates Canvas
            CheckUpdateButton.Content = mui.GetString("ID_Btn_Check_Update");
            //Checking Canvas
            CheckingLabel.Content = mui.GetString("ID_Checking_Update");
            CancelCheckButton.Content = mui.GetString("ID_Btn_Cancel");
            //Working Canvas
            CheckUpdateAtOnceButton.Content = mui.GetString("ID_Btn_Check_Update");
            InstallUpdateButton.Content = mui.GetString("ID_Btn_Install");
            CancelInstallButton.Content = mui.GetString("ID_Btn_Cancel");

            //CheckLogs block
            CheckLogsHyperlink.Inlines.Clear();
            CheckLogsHyperlink.Inlines.Add(mui.GetString("ID_Check_Logs")); 


            // UpdateSettingCanvas
            CriticalTip.Content = mui.GetString("ID_Critical_Update");
            
            CriticalUpdateComboBox.Items[0] = mui.GetString("ID_AutoInstall");
            CriticalUpdateComboBox.Items[1] = mui.GetString("ID_Check_Uninstall");
            RecommendedTip.Content = mui.GetString("ID_Recommended_Update");
            
            RecommendedUpdateComboBox.Items[0] = mui.GetString("ID_AutoInstall");
            RecommendedUpdateComboBox.Items[1] = mui.GetString("ID_Check_Uninstall");
            RecommendedUpdateComboBox.Items[2] = mui.GetString("ID_Never_Check");
            CheckUpdateTimeTip.Content = mui.GetString("ID_CheckUpdate_Time");
            

            CheckUpdateComboBox.Items[0] = mui.GetString("ID_Everyday");
            CheckUpdateComboBox.Items[1] = mui.GetString("ID_Every_ThreeDay");
            CheckUpdateComboBox.Items[2] = mui.GetString("ID_Everyweek");
            CheckUpdateComboBox.Items[3] = mui.GetString("ID_Every_TwoWeek");
            CheckUpdateComboBox.Items[4] = mui.GetString("ID_EveryMonth");
            CheckUpdateComboBox.Items[5] = mui.GetString("ID_Every_TwoMonth");
            CheckUpdateComboBox.Items[6] = mui.GetString("ID_Never_Check");
            AuoInstallTimeTip.Content = mui.GetString("ID_AutoInstall_Time");
            

            InstallDateComboBox.Items[0] = mui.GetString("ID_Everyday");
            InstallDateComboBox.Items[1] = mui.GetString("ID_EverySunday");
            InstallDateComboBox.Items[2] = mui.GetString("ID_EveryMonday");
            InstallDateComboBox.Items[3] = mui.GetString("ID_EveryTuesday");
            InstallDateComboBox.Items[4] = mui.GetString("ID_EveryWednesday");
            InstallDateComboBox.Items[5] = mui.GetString("ID_EveryThursday");
            InstallDateComboBox.Items[6] = mui.GetString("ID_EveryFriday");
            InstallDateComboBox.Items[7] = mui.GetString("ID_EverySaturday");

            // Hour entries put the localised AM or PM text first. Index 0 gives 12 with AM, 9
            // gives 09, 12 gives 12 with PM and 13 gives 01 with PM.
            for (int i = 0; i < InstallTimeComboBox.Items.Count; i++)
            {
                string AmPm = (i < 12) ? mui.GetString("ID_AM") : mui.GetString("ID_PM");
                string Hour;
                if (i % 12 == 0)        
                {
                    Hour = "12";
                }
                else if (i % 12 == 10||i %12 ==11)
                {   
                    Hour = (i % 12).ToString();
                }
                else    // 1~9
                {
                    Hour = "0" + (i % 12).ToString();
                }
                InstallTimeComboBox.Items[i] = AmPm + " " + Hour + ":00";
            }
            SaveButton.Content = mui.GetString("ID_Btn_Save");
            CancelButton.Content = mui.GetString("ID_Btn_Cancel");
            //UpdateListCanvas
            itemGridView.Columns[1].Header = mui.GetString("ID_UpdateList_Severity");
            itemGridView.Columns[2].Header = mui.GetString("ID_UpdateList_Item");
            itemGridView.Columns[3].Header = mui.GetString("ID_UpdateList_Size");
            OKButton.Content = mui.GetString("ID_Btn_Install");
            CancelSelectButton.Content = mui.GetString("ID_Btn_Cancel");
            //RegisterCanvas
            NoRegisterText.Text = mui.GetString("ID_UNREG_INTRODUCE");

            // Left edge = window width - 142 - button width, so a 300-pixel button in a 2000-pixel
            // window sits at 1558.
            CheckUpdateButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double buttonLength = CheckUpdateButton.DesiredSize.Width;
            Canvas.SetLeft(CheckUpdateButton, this.Width-142-buttonLength);

            // The second check button sits to the left of the install button, with a 37-pixel gap
            // between them.
            CheckUpdateAtOnceButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            buttonLength = CheckUpdateAtOnceButton.DesiredSize.Width;
            Canvas.SetLeft(CheckUpdateAtOnceButton, this.Width - 142-InstallUpdateButton.Width-37-buttonLength);
            
        }

        /// <summary>
        /// Starts a new item load. WndProc receives WM_LOADITEMSTHREADOVER when it ends.
        /// </summary>
        private void LoadUpdateItems()
        {
            loadItemsThread = new Thread(LoadItemsThreadStart);
            loadItemsThread.Start();
        }
        /// <summary>
        /// Starts a fresh install on a worker, the same way InstallUpdateButton_Click does.
        /// </summary>
        private void UpdateItems()
        {
            updateThread = new Thread(UpdateThreadStart);
            updateThread.Start();
        }

        /// <summary>
        /// Fetches upgradable items on a worker with two calls. The first call, with a null buffer,
        /// reports the byte size needed; the item array is sized from it, rounding a partial item
        /// up; the second call fills the array. Without a network connection neither call is made
        /// and Fail_Connect_Server is reported. itemCount and updateItems are written before the
        /// post, and the result goes to WndProc as wParam.
        /// </summary>
        private void LoadItemsThreadStart()
        {            
            uint callResult = 0;
            int connectionStatus=0;                                        
            if(!Win32Natives.InternetGetConnectedState(ref connectionStatus,0))  
            {
                callResult = (uint)ResultEnum.Fail_Connect_Server;
            }
            else
            {
                int totalBufferSize = 0;
                callResult = UpdateWrapper.GetUpgradableItems(isReleaseMode, null, ref totalBufferSize);
                Int32 bufferSize = Marshal.SizeOf(typeof(SwItem));
                if (totalBufferSize % bufferSize == 0)
                {
                    itemCount = totalBufferSize / bufferSize;
                }
                else
                {
                    itemCount = (totalBufferSize / bufferSize) + 1;
                }
                // With a size of zero, updateItems is left as it was and the first call's result
                // is reported.
                if (itemCount > 0)
                {
                    updateItems = new SwItem[itemCount];
                    callResult = UpdateWrapper.GetUpgradableItems(isReleaseMode, updateItems, ref totalBufferSize);
                }
            }
            Message msg = Message.Create(hwnd, WM_LOADITEMSTHREADOVER, new IntPtr(callResult), new IntPtr(0));
            Win32Natives.PostMessage(msg.HWnd, msg.Msg, msg.WParam, msg.LParam);
        }

        /// <summary>
        /// Used for restored items. It rebuilds the list, checkboxes, install button and page, then
        /// lets the App decide whether an auto-install is due.
        /// </summary>
        private void RefreshAfterLoadItems()
        {
            RefreshItemLists();
            EnableCheckBox();
            SetInstallButtonState();
            RefreshMainPage();
            ((App)System.Windows.Application.Current).CheckAutoInstall(false);
        }
        /// <summary>
        /// Starts a fresh item load and resets selection and progress counts. It does nothing while
        /// a load is running, or while an install is running and forceRefresh is false.
        /// CheckUpdateButton_Click calls it directly; it also runs through the Dispatcher after an
        /// install ends.
        /// </summary>
        public void RefreshAfterUpdate(bool forceRefresh)
        {
            if (updateThread != null && !forceRefresh && updateThread.IsAlive)
            {
                //Still updating
                return;
            }
            if (loadItemsThread != null && loadItemsThread.IsAlive)
            {
                //Still loading results            
                return;
            }
            LoadUpdateItems();
            SetLoadingState(false);
            // After an install, the status reports that it finished and that a new check follows;
            // otherwise the status is cleared.
            if (isUpdateFinish)
            {
                StatusText.Text = mui.GetString("ID_Update_Finish_Detect");
            }
            else
            {
                StatusText.Text = "";
            }
            // The committed selection and the progress counts are reset because the new load
            // replaces the list they refer to.
            selectItemIndexList.Clear();
            TitleCheckBox.IsChecked = false;
            updateItemCount = 0;
            selectItemCount = 0;
        }
        /// <summary>
        /// Called by the App for automatic installs. Critical and recommended items are checked or
        /// unchecked by category, then the install runs as if Install were clicked, with a null
        /// sender so the App's hideErrorMsg choice is kept.
        /// </summary>
        public void InstallItems(Boolean criticalInstall, Boolean recommendedInstall)
        {
            if (((App)System.Windows.Application.Current).hideUI == false)
            {
                ShowMainWindow();
            }
            if (criticalInstall)
            {
                itemList.SelectCriticalItems();
            }
            else
            {
                itemList.UnselectCriticalItems();
            }
            if (recommendedInstall)
            {
                itemList.SelectRecommendedItems();
            }
            else
            {
                itemList.UnselectRecommendedItems();
            }
            InstallUpdateButton_Click(null, null);
        }
        #endregion
        #region List Item(s) related method(s)

        /// <summary>
        /// The first column shows each row's FirstColumn object, its checkbox, centred inside a
        /// ContentControl.
        /// </summary>
        private void SetListDataBinding()
        {
            //Set column format
            DataTemplate checkColumnTemplate = new DataTemplate(typeof(CheckBox));
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentControl));   
            content.SetValue(ContentControl.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetBinding(ContentControl.ContentProperty, new Binding("FirstColumn"));
            checkColumnTemplate.VisualTree = content;
            itemFirstColumn.CellTemplate = checkColumnTemplate;

            ((ListView)ItemListView).View = itemGridView;
        }
        private void CreateItemLists()
        {
            // Created once; later loads clear and refill this same list rather than replacing it.
            itemList = new UpdateItemList(this, ListType.ItemList);
            ItemListView.ItemsSource = itemList;
            
        }
        /// <summary>
        /// Rebuilds itemList from updateItems. Slots with an empty name are skipped, so i (the
        /// updateItems position) and realCount (the display row) can differ. After the rebuild only
        /// critical items are checked, and that becomes the committed selection.
        /// </summary>
        private void RefreshItemLists()
        {
            //refresh the item List
            ItemListView.ItemsSource = null;
            itemList.ClearList();            
            selfUpdateExist = false;
            int realCount = 0;
            for (int i = 0; i < itemCount; i++)
            {
                //We don't know if there are item wait to be install, because the real item count may less then maximum item count(SIZE_OF_ALDATA / SIZE_OF_ITEM)
                //So we can't read the item until the File path is not empty
                if (updateItems[i].name != "")
                {
                    string severityTitle = String.Empty;
                    if (updateItems[i].severity == (uint)App.ItemSeverity.Critical)
                    {
                        severityTitle = mui.GetString("ID_Severity_Column_Critical");
                    }
                    else if (updateItems[i].severity == (uint)App.ItemSeverity.Recommended)
                    {
                        severityTitle = mui.GetString("ID_Severity_Column_Recommended");
                    }
                    // The updater's own item is recognised by its title, excluding names that
                    // carry any of the test markers checked here. If several items match, the last
                    // one wins.
                    if (updateItems[i].title == "BRIVERIA Live Update" && updateItems[i].name.ToLower().Contains("test item") == false&&
                        !updateItems[i].name.Contains("测试")&&!updateItems[i].name.Contains("測試"))
                    {
                        selfUpdateString = updateItems[i].name;
                        selfUpdateExist = true;
                    }
                    // AddItem receives both the updateItems position and the display row, so a
                    // checkbox can report the position back.
                    itemList.AddItem(i, realCount, severityTitle, updateItems[i].name, updateItems[i].version, updateItems[i].size, updateItems[i].description,updateItems[i].releaseTime);
                    realCount++;
                }
            }
            
            ItemListView.ItemsSource = itemList;
            itemList.SelectCriticalItems();
            SaveSelectedItems();
        }
        //Declare Delegate
        private delegate void RefreshAfterLoadDelegate();
        private delegate void RefreshAfterUpdateDelegate(bool forceRefresh);
        private delegate void RefreshProgressBarDelegate(bool isUpdate, string name, int percentage);

        private double GetUpdateInfoMaxLength(string updateInfo, string updateList, string selectedInfo)
        {
            double[] updateInfoPixel = new double[3];

            FormattedText fomattedText1 = new FormattedText(updateInfo, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Segoe UI"),  42, Brushes.White);
            updateInfoPixel[0] = fomattedText1.Width;
            FormattedText fomattedText2 = new FormattedText(updateList, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Segoe UI"), 36, Brushes.White);     
            updateInfoPixel[1] = fomattedText2.Width;
            FormattedText fomattedText3 = new FormattedText(selectedInfo, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Segoe UI"), 36, Brushes.White); 
            updateInfoPixel[2] = fomattedText3.Width;

            double maxLength = 0;
            foreach(double eachData in updateInfoPixel)
            {
                double dataConverted = (double)eachData;
                if (dataConverted > maxLength)
                {
                    maxLength = dataConverted;
                }
            }
                     
            return maxLength;
        }
        // When other windows closed, update the main window
        public void RefreshMainPage()
        {
            // Shows the main page with either the no-updates view or the counts and selection
            // summary. It then shows the last check and install times, converted from seconds
            // since App.ORIGINAL_DATETIME; a stored 86400 shows one day after that origin.
            UpdateListCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            MainPageCanvas.Visibility = Visibility.Visible;
            CheckingCan.Visibility = Visibility.Hidden;

            int criticalCount = itemList.GetCriticalCount();
            int recommendedCount = itemList.GetRecommendedCount();            
            if (criticalCount + recommendedCount == 0)
            {
                NoUpdateCan.Visibility = Visibility.Visible;
                WorkingCan.Visibility = Visibility.Hidden;           
                NoUpdateLabel.Content = mui.GetString("ID_No_Updates");
            }
            else
            {
                NoUpdateCan.Visibility = Visibility.Hidden;
                WorkingCan.Visibility = Visibility.Visible;               
                CheckUpdateAtOnceButton.Visibility = Visibility.Visible;
                InstallUpdateButton.Visibility = Visibility.Visible;

                ProgressBarCanvas.Visibility = Visibility.Hidden;
                int criticalSelectCount = itemList.GetCriticalSelectCount();
                int recommendedSelectCount = itemList.GetRecommendedSelectCount();
                int selectSize = itemList.GetSelectSize();

                // Install is enabled only when at least one critical or recommended item is
                // selected; the list page's OK button follows it.
                InstallUpdateButton.IsEnabled = !((criticalSelectCount + recommendedSelectCount) == 0);
                OKButton.IsEnabled = InstallUpdateButton.IsEnabled;

                CriticalNumber.Content = criticalCount.ToString();
                CriticalLabel.Inlines.Clear();
                CriticalLabel.Inlines.Add(mui.GetString("ID_Critical_Update")); 
                OptionNumber.Content = recommendedCount.ToString();
                OptionLabel.Inlines.Clear();
                OptionLabel.Inlines.Add(mui.GetString("ID_Recommended_Update"));  
                
                string infoText = string.Format(mui.GetString("ID_Status_Select"), criticalSelectCount, recommendedSelectCount, SizeFormat(selectSize));                                                      
                UpdateInfoHyperlink.Content = infoText;
                
            }
            SetCriticalNotice(true);     
            //Generate time string
            int lastCheckTime = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", int.MinValue);
            if (lastCheckTime == Int32.MinValue)
            {
                RecentCheckUpdateTextBlock.Text = mui.GetString("ID_CheckUpdate_Time") + ": " + mui.GetString("ID_None");
            }
            else
            {
                DateTime checkTime = App.ORIGINAL_DATETIME + new TimeSpan(0, 0, lastCheckTime);
                RecentCheckUpdateTextBlock.Text = mui.GetString("ID_CheckUpdate_Time") + ": " + checkTime.ToString("yyyy/MM/dd HH:mm");
            }
            int lastInstallTime = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastInstallTime", int.MinValue);
            if (lastInstallTime == Int32.MinValue)
            {
                LastInstallTimeTextBlock.Text = mui.GetString("ID_AutoInstall_Time") + ": " + mui.GetString("ID_None");
            }
            else
            {
                DateTime lastInstallDateTime = App.ORIGINAL_DATETIME + new TimeSpan(0, 0, lastInstallTime);
                LastInstallTimeTextBlock.Text = mui.GetString("ID_AutoInstall_Time") + ": " + lastInstallDateTime.ToString("yyyy/MM/dd HH:mm");
            }

            RefreshCountInfo();                
            // While an error window keeps this window disabled, enabling the links is deferred to
            // RecoveryFromErrorMessage through needEnableLink.
            if(!this.IsEnabled)                                               
            {         
                needEnableLink = true;
            }                                                                
            else                                                              
            {
                UpdateSettingButton.IsEnabled = true;                            
                CheckLogsHyperlink.IsEnabled = true;
                CriticalLabel.IsEnabled = true;                                   
                OptionLabel.IsEnabled = true;                                     
            }
            StatusText.Text = "";
        }
        /// <summary>
        /// Formats a byte count with two decimals: 500 gives "500 bytes", 1536 gives "1.50kb" and
        /// 3145728 gives "3.00mb". The decimal separator follows the current culture.
        /// </summary>
        private string SizeFormat(int totalSize)      
        {
            string sizeString= string.Empty;
            if (totalSize < 1024)
            {
                sizeString = String.Format("{0} bytes", totalSize);
            }
            else if (totalSize < 1024 * 1024)
            {
                sizeString = String.Format("{0:F2}kb", ((double)totalSize) / 1024);
            }
            else
            {
                sizeString = String.Format("{0:F2}mb", ((double)totalSize) / 1024 / 1024);
            }
            return sizeString;
        }
        // Do a type-safe local language format for a specific UIElement, skip if the UIElement has not the property - Content
        private void SafeFormat(ref Label label, string stringID, Int32 val1, Int32 val2)
        {
            Int32 lang_id = Win32Natives.GetUserDefaultUILanguage(); 
            string id_lang = string.Format("{0:X}", lang_id); 

            try                                                   
            {
                if (val1 == -1)                                   
                {
                    label.Content = string.Format(mui.GetString(stringID));
                }
                else if (val2 == -1)                              
                {
                    label.Content = string.Format(mui.GetString(stringID), val1);
                }
                else                                              
                {
                    label.Content = string.Format(mui.GetString(stringID), val1, val2);
                }                                              
            }
            catch (Exception)
            {
                label.Content = string.Empty;
            }
        }
        /// <summary>
        /// Drops the finished state as soon as anything is selected; otherwise it shows the
        /// finished status text.
        /// </summary>
        public void RefreshCountInfo()
        {
            int count = itemList.GetSelectCount();
            if (isUpdateFinish && count != 0)
            {
                isUpdateFinish = false;
            }

            if (isUpdateFinish)
            {
                StatusText.Text = mui.GetString("ID_Update_Finish");
            }
        }

        /// <summary>
        /// Called when an item is newly checked. Its dependencies are checked first through
        /// itemList; then the item is committed if its position lies inside updateItems, and the
        /// install buttons are updated.
        /// </summary>
        public void AddSelectItem(int itemIndex)
        {
            int dependCount = GetDependenceCount(itemIndex);
            int[] dependenceItemArray = null;
            if (dependCount > 0)
            {
                dependenceItemArray = new int[dependCount];
                GetDependenceArray(itemIndex, dependCount, ref dependenceItemArray);
                itemList.SelectDependencyItems(dependenceItemArray, dependCount);
            }
            if (itemIndex > -1 && itemIndex < itemCount)
            {
                selectItemIndexList.Add(itemIndex);
            }
            SetInstallButtonState();

        }
        /// <summary>
        /// Counts dependencies by matching each entry of the item's dependence list against the
        /// index field of the first itemCount items. A touchpad item also depends on every item
        /// whose name contains the substring tested here. GetDependenceArray must apply exactly the
        /// same rules, because it fills an array sized by this count.
        /// </summary>
        public int GetDependenceCount(int itemIndex)
        {
            int dependCount = 0;
            SwItem tempItem = ((updateItems[itemIndex]));
            foreach (int dependItem in tempItem.dependence)
            {
                foreach (SwItem eachItem in updateItems.Take(itemCount))
                {
                    if (eachItem.index == dependItem)
                    {
                        dependCount++;
                    }
                }
            }
            if (tempItem.type == (uint)ItemType.AL_ITEM_TYPE_TOUCHPAD)
            {
                foreach (SwItem eachItem in updateItems.Take(itemCount))
                {
                    if (eachItem.name.Contains("WinFlash"))
                    {
                        dependCount++;
                    }
                }
            }
            return dependCount;
        }
        /// <summary>
        /// Second pass of the dependency lookup. It stores updateItems positions, not index values:
        /// dependence {7, 9}, where index 7 sits at position 2 and 9 is absent, gives a count of 1
        /// and the array {2}. The size check keeps extra matches from writing past the array.
        /// </summary>
        public void GetDependenceArray(int itemIndex, int arraySize, ref int[] dependenceArray)
        {
            int addDependCount = 0;
            SwItem tempItem = ((updateItems[itemIndex]));
            foreach (int dependItem in tempItem.dependence)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    if (dependItem == updateItems[i].index)
                    {
                        if (addDependCount < arraySize)
                        {
                            dependenceArray[addDependCount] = i;
                            addDependCount++;
                        }
                    }
                }
            }
            if (tempItem.type == (uint)ItemType.AL_ITEM_TYPE_TOUCHPAD)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    if (updateItems[i].name.Contains("WinFlash"))
                    {
                        if (addDependCount < arraySize)
                        {
                            dependenceArray[addDependCount] = i;
                            addDependCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Positions outside updateItems are ignored, and only the first occurrence is removed from
        /// the committed list.
        /// </summary>
        public void RemoveSelectItem(int itemIndex)
        {
            if (itemIndex > -1 && itemIndex < itemCount)
            {
                selectItemIndexList.Remove(itemIndex);
                SetInstallButtonState();
            }
        }
        /// <summary>
        /// Both install buttons follow whether any item is committed.
        /// </summary>
        private void SetInstallButtonState()
        {
            if (selectItemIndexList.Count > 0)
            {
                OKButton.IsEnabled = true;
                InstallUpdateButton.IsEnabled = true;
            }
            else if (selectItemIndexList.Count == 0)
            {
                OKButton.IsEnabled = false;
                InstallUpdateButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Copies the committed items into selectItems in selection order. It does so only when
        /// selectCount is nonzero and equals the committed list's size; otherwise selectItems is
        /// left as allocated.
        /// </summary>
        private void GetSelectItems(ref SwItem[] selectItems,int selectCount)
        {
            if (selectCount != 0 && selectCount == selectItemIndexList.Count)
            {
                int realCount = 0;
                for (int i = 0; i < selectItemIndexList.Count; i++)
                {
                    int currentIndex = selectItemIndexList[i];
                    if (realCount < selectCount)
                    {
                        selectItems[realCount] = (updateItems[currentIndex]);
                        realCount++;
                    }
                }
            }
        }

        #endregion
        #region CanvasControl

        // Close to Notification Area
        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides to the notification area instead of closing, so the window object and its
            // threads stay alive; the finished state is dropped.
            Hide();            
            isUpdateFinish = false;
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        // Minimize
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        // Enter Update Setting Page
        private void UpdateSettingButton_Click(object sender, RoutedEventArgs e)
        {
            // Any item load is aborted before the settings page opens.
            if (loadItemsThread != null)
            {
                loadItemsThread.Abort();
            }

            GoToUpdateSettingPage();
            CheckUpdateAtOnceButton.IsEnabled = true;
        }       
               
        // Drag the main window      
        private void MainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// Runs a fresh install on a worker. It resets per-install counters, copies the committed
        /// items into a buffer of count times the marshalled item size, and calls the native update
        /// with download and install callbacks. Test mode is used for special updates or when not
        /// in release mode. The result then goes to ActionAfterUpdate, which posts
        /// WM_UPDATETHREADOVER.
        /// </summary>
        private void UpdateThreadStart()
        {
            // With no selected items the worker returns before starting an install.
            if (selectItemCount <= 0)
            {
                return;
            }
            // Counters are reset for each install. downloadItemCount starts at 1 because the first
            // reported name is item one.
            downloadItemCount = 1;
            updateItemCount = 0;
            previousName = "";
            needReboot = false;
            hasInstalledTools = false;
            
            SwItem[] selectItems = new SwItem[selectItemCount];
            GetSelectItems(ref selectItems, selectItemCount);         
                      
            // Buffer size in bytes: the item count times the marshalled size of one SwItem.
            Int32 bufferSize = selectItems.Length * Marshal.SizeOf(selectItems[0]);
            uint hModule = 0;
            if (isSpecialUpdate||!isReleaseMode)
            {
                // Testing(0X3)                                                     
                hModule = UpdateWrapper.Update((uint)ReleaseMode.Test, isReleaseMode, selectItems, bufferSize, DownloadCallback, UpdateCallback);
            }
            else
            {
                hModule = UpdateWrapper.Update((uint)ReleaseMode.Normal, isReleaseMode, selectItems, bufferSize, DownloadCallback, UpdateCallback);
            }
            // For a fresh install, only special updates touch the special-update registry state; a
            // resumed install always does.
            if (isSpecialUpdate)
            {
                CheckSpecialUpdate(hModule);
            }
            isUpdateFinish = true;
            ActionAfterUpdate(hModule, false);
        }
        // Do update during start-up
        private void KeepUpdateThreadStart()
        {
            
            // Continues the install that the native layer was running before the restart,
            // reporting progress only through UpdateCallback. Its result always passes through
            // CheckSpecialUpdate and reaches WndProc as WM_KEEPUPDATETHREADOVER.
            uint keepUpdateReturn = UpdateWrapper.KeepUpdate(UpdateCallback);
            CheckSpecialUpdate(keepUpdateReturn);
            isUpdateFinish = true;
            ActionAfterUpdate(keepUpdateReturn, true);
        }
        /// <summary>
        /// Called by the native layer on the worker thread. The progress is queued to the UI thread
        /// with isUpdate false.
        /// </summary>
        private void DownloadCallback(string name, int percentage)
        {
            object[] args = { false, name, percentage };        
            RefreshProgressBarDelegate processBar = new RefreshProgressBarDelegate(ProgressBarCallBack);
            this.Dispatcher.BeginInvoke(processBar, args);
        }
        /// <summary>
        /// Counts distinct install items. A name different from CurrentUpdate in the registry
        /// raises updateItemCount and persists both values, so a resumed install keeps counting
        /// from where it stopped. Reports A, A, B give a count of 2 when B arrives.
        /// </summary>
        private void UpdateCallback(string name, int percentage)
        {
            //Check if the updating process is upper than last one
            string prevUpdateItem = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "CurrentUpdate", "");
            if (name != prevUpdateItem)
            {
                updateItemCount++;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "CurrentUpdate", name);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", updateItemCount);                
            }
            else if(updateItemCount == 0)
            {            
                // To avoid a crash, if happen it, update itemCount = 1;          
                updateItemCount = 1;                                             
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", updateItemCount);
            }
            object[] args = { true, name, percentage };
            RefreshProgressBarDelegate processBar = new RefreshProgressBarDelegate(ProgressBarCallBack);
            this.Dispatcher.BeginInvoke(processBar, args);
        }
        /// <summary>
        /// Draws progress on the UI thread. Install progress shows "(n/m)" when the persisted
        /// counts exist; download progress numbers items by name changes and disables Cancel at 100
        /// percent. For example, 40 percent gives a bar of 1192 * 40 / 100 = 476 pixels, and
        /// out-of-range values fill the bar.
        /// </summary>
        private void ProgressBarCallBack(bool isUpdate, string name, int percentage)
        {
            if (!isUpdateCancel)
            {
                if (isUpdate)
                {
                    if (isValueExist)
                    {
                        StatusText.Text = name + " " + string.Format("({0}/{1})", updateItemCount, selectItemCount); 
                    }
                    else
                    {
                        StatusText.Text = name;
                    }
                }
                else
                {
                    // The first name only sets previousName; each later change of name raises
                    // downloadItemCount, so names A, A, B, C give counts 1, 1, 2, 3.
                    if (previousName == "")
                    {
                        previousName = name;
                    }
                    else if (name != previousName)
                    {
                        previousName = name;
                        downloadItemCount++;
                    }                    
                    StatusText.Text = name + " " + string.Format("({0}/{1})", downloadItemCount, selectItemCount); 
                    CancelInstallButton.IsEnabled = percentage == 100 ? false : true;
                }
                // When the counts are unknown, install progress fixes the bar at 1168 pixels and
                // returns before the percentage label is updated.
                if (!isValueExist)
                {
                    if (isUpdate)
                    {
                        LoadingBarImage.Width = 1168;
                        return;
                    }
                }
                if (percentage >= 0 && percentage <= 100)
                {
                    LoadingBarImage.Width = progressBarLength * percentage / 100;
                }
                else
                {
                    LoadingBarImage.Width = progressBarLength;
                }
            }
            // The percentage label is still updated after a cancellation; only the bar and status
            // text are frozen.
            UpdatePercentLabel.Content = (isUpdate ? updateStr : downloadStr) + " " + percentage.ToString() + "%";
        }
        /// <summary>
        /// Tracks the special-update flow in the registry from the flags of a native result. With
        /// TriggerTesting, a reboot or shutdown result creates SpecialUpdate as 0 if absent;
        /// otherwise RetryCount is reset, isSpecialUpdate is cleared when SpecialUpdate was absent
        /// or 0 or RetryCount was 1, and SpecialUpdate is deleted. With TriggerRetest, a reboot or
        /// shutdown sets SpecialUpdate to 1; otherwise the same clearing and deletion run.
        /// </summary>
        private void CheckSpecialUpdate( uint ret)
        {
            if (((uint)ret | (uint) UpdateReseult.TriggerTesting) == (uint)ret)
            {
                // This local retryCount holds the SpecialUpdate value, not RetryCount, and it
                // hides the field of the same name.
                int retryCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", int.MinValue);
                if (((uint)ret | (uint)UpdateAction.ActionReboot) == (uint)ret || ((uint)ret | (uint)UpdateAction.ActionShutdown) == (uint)ret)
                {
                    if (retryCount == Int32.MinValue)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", 0);
                    }
                }
                else
                {
                    if (retryCount == Int32.MinValue || retryCount == 0)
                    {                                                                                   
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);                    
                        isSpecialUpdate = false;
                    }
                    else
                    {
                        int retryCountTemp = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", int.MinValue);
                        if (retryCountTemp == 1)
                        {                                                                                   
                            isSpecialUpdate = false;                                                         
                        }
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
                    }
                    DeleteSpecialUpdateValue();
                    return;
                }
            }
            else if (((uint)ret | (uint)UpdateReseult.TriggerRetest) == (uint)ret)
            {
                int retryCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", int.MinValue);
                if (((uint)ret | (uint)UpdateAction.ActionReboot) == (uint)ret || ((uint)ret | (uint)UpdateAction.ActionShutdown) == (uint)ret)
                {
                    if (retryCount == Int32.MinValue || retryCount != 1)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", 1);
                    }
                }
                else
                {   
                    int retryCountTemp = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", int.MinValue);
                    if (retryCountTemp == 1)
                    {                                                                             
                        isSpecialUpdate = false;                                                  
                    }                                                                             
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);                    
                    DeleteSpecialUpdateValue();
                }
            }
        }
        /// <summary>
        /// Stores the release/test mode under the current user's key, so the process that runs
        /// after a self-update can restore it in DoKeepUpdate.
        /// </summary>
        public void SaveRunningMode()
        {
            RegistryKey pReg_Key = Registry.CurrentUser.CreateSubKey(@"Software\BRIVERIA\BRIVERIA Live Update");
            pReg_Key.SetValue("isReleaseRunningMode", isReleaseMode );
        }
        /// <summary>
        /// Reads that value once and deletes it. A missing key or value means release mode.
        /// </summary>
        public Boolean GetRunningMode()
        {
            RegistryKey pReg_Key = Registry.CurrentUser.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
            if (pReg_Key != null)
            {
                object val = pReg_Key.GetValue("isReleaseRunningMode");
                if (val != null)                                          
                {
                    Boolean running_Mode = Convert.ToBoolean(val);        
                    pReg_Key.DeleteValue("isReleaseRunningMode");
                    return running_Mode;
                }
                else
                {
                    return true;
                }

            }
            return true;
        }
        /// <summary>
        /// Records the reboot and installed-tools state from the result flags; a result of exactly
        /// 1 also counts as installed. It then posts the result to WndProc.
        /// </summary>
        private void ActionAfterUpdate(uint updateReturn,Boolean isKeepUpdating)
        {
            if ((updateReturn|(uint)UpdateAction.ActionReboot) == (uint)updateReturn)
            {
                needReboot = true;
            }
            if (updateReturn == 1 || (updateReturn|(uint)UpdateAction.ActionReboot) == (uint)updateReturn || (updateReturn|(uint)UpdateAction.ActionShutdown) == (uint)updateReturn )
            {
                hasInstalledTools = true;
            }
            Message msg = new Message();
            // The message id tells WndProc whether a fresh or a resumed install ended; the result
            // travels as wParam.
            if (isKeepUpdating)
            {
                msg = Message.Create(hwnd, WM_KEEPUPDATETHREADOVER, new IntPtr((int)updateReturn), new IntPtr(0));
            }
            else
            {
                msg = Message.Create(hwnd, WM_UPDATETHREADOVER, new IntPtr((int)updateReturn), new IntPtr(0));                                
            }
            Win32Natives.PostMessage(msg.HWnd, msg.Msg, msg.WParam, msg.LParam);
        }
        private void ActionAfterKeepUpdate(int keepUpdateReturn)
        {
            if ((keepUpdateReturn|(uint)UpdateAction.ActionReboot) == (int)keepUpdateReturn)
            {
                needReboot = true;
            }
            if (keepUpdateReturn == 1 || (keepUpdateReturn|(uint)UpdateAction.ActionReboot) == (int)keepUpdateReturn || (keepUpdateReturn|(uint)UpdateAction.ActionShutdown) == (int)keepUpdateReturn )
            {
                hasInstalledTools = true;
            }

            Message msgKeepUpdate = Message.Create(hwnd, WM_KEEPUPDATETHREADOVER, new IntPtr(keepUpdateReturn), new IntPtr(0)); 
            Win32Natives.PostMessage(msgKeepUpdate.HWnd, msgKeepUpdate.Msg, msgKeepUpdate.WParam, msgKeepUpdate.LParam);
            
        }
        /// <summary>
        /// Removes the per-install registry values so nothing is resumed on the next start. This
        /// includes TotalItemCount, which also stops GetUpdateList from restoring the old list. The
        /// App's check timer goes back to 10000, undoing the 1000 set when the install began.
        /// </summary>
        private void DeleteTempRegValue()
        {
            RegistryKey pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
            if (pRegKey != null)
            {
                // Each value is deleted only if present, because RegistryKey.DeleteValue throws
                // for a missing value.
                int val = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", int.MinValue);
                if (val != Int32.MinValue)
                {
                    pRegKey.DeleteValue("UpdateCount");
                }
                string val2 = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "CurrentUpdate", "");
                if (val2 != "")
                {
                    pRegKey.DeleteValue("CurrentUpdate");
                }
                int val3 = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", int.MinValue);
                if (val3 != Int32.MinValue)
                {
                    pRegKey.DeleteValue("SelectCount");
                }
                int val4 = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", int.MinValue);
                if (val4 != Int32.MinValue)
                {
                    pRegKey.DeleteValue("TotalItemCount");
                }
                pRegKey.Close();
            }
            ((App)System.Windows.Application.Current).checkTimeTimer.Interval = 10000;
        }
        /// <summary>
        /// Deletes SpecialUpdate if it is present, using the same presence check.
        /// </summary>
        private void DeleteSpecialUpdateValue()
        {
            RegistryKey reg_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
            if (reg_key != null)
            {
                int val = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", int.MinValue);
                if (val != Int32.MinValue)
                {
                    reg_key.DeleteValue("SpecialUpdate");
                }

            }
        }
        private void EnableCheckBox()
        {
            TitleCheckBox.IsEnabled = true;
            itemList.EnableCheckBox();
        }
        /// <summary>
        /// Locks the header and row checkboxes together while an install runs, so the selection
        /// cannot change under the worker.
        /// </summary>
        private void DisableCheckBox()
        {
            TitleCheckBox.IsEnabled = false;
            itemList.DisableCheckBox();
        }
        /// <summary>
        /// Both states reset the bar to zero and hide the check and install buttons. The loading
        /// state also shows the progress area with a downloading status.
        /// </summary>
        private void SetLoadingState(bool isLoading)
        {                      
            CheckUpdateAtOnceButton.Visibility = Visibility.Hidden;
            InstallUpdateButton.Visibility = Visibility.Hidden;
            LoadingBarImage.Width = 0;
            UpdatePercentLabel.Content = "";
            if (isLoading)
            {               
                StatusText.Text = mui.GetString("ID_Status_Download") + "...";
                ProgressBarCanvas.Visibility = Visibility.Visible;               
            }
            else
            {
                StatusText.Text = "";
                ProgressBarCanvas.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The header checkbox checks or unchecks every row at once.
        /// </summary>
        private void TitleCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            itemList.SelectAllRows(true);
        }

        private void TitleCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            itemList.SelectAllRows(false);
        }
        //when user close MainWindow, we need to abort all the thread including LoadItemsThread,UpdateThread,CheckIfHasUpdateThread
        public void CloseMainWindow()
        {
            // Each running worker is aborted before the window closes. A native update or
            // registration is asked to cancel first.
            if (loadPreviousItemsThread != null && loadPreviousItemsThread.IsAlive)
            {
                loadPreviousItemsThread.Abort();
            }
            if (loadItemsThread != null && loadItemsThread.IsAlive)
            {
                loadItemsThread.Abort();
            }
            if (updateThread != null && updateThread.IsAlive)
            {
                UpdateWrapper.CancelUpdate();
                updateThread.Abort();
            }
            if (registerThread != null && registerThread.IsAlive)
            {
                UpdateWrapper.CancelRegister();
                registerThread.Abort();
            }
            if (advertisementCheckThread != null && advertisementCheckThread.IsAlive)
            {
                advertisementCheckThread.Abort();
            }
            this.Close();
        }

        private delegate void AdvertisementCheckDelegate(bool canNavigator, string url);
        /// <summary>
        /// Starts registration unless one is already running.
        /// </summary>
        private void MessageButton_Click(object sender, RoutedEventArgs e)
        {
            if (registerThread != null && registerThread.IsAlive)
            {
                return;
            }
            registerThread = new Thread(RegisterThreadStart);
            registerThread.Start();
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        /// <summary>
        /// Registration runs off the UI thread; on success the banner is re-evaluated on the UI
        /// thread.
        /// </summary>
        private void RegisterThreadStart()
        {
            bool result = UpdateWrapper.Register();
            if (result)
            {
                HideMessageButtonDelegate hideButton = new HideMessageButtonDelegate(RefreshAfterRegister);
                this.Dispatcher.BeginInvoke(hideButton, null);
            }
        }
        private delegate void HideMessageButtonDelegate();

        private void RefreshAfterRegister()
        {
            if (UpdateWrapper.IsRegistered())
            {
                RegisterCan.Visibility = Visibility.Hidden;
            }
            else
            {
                RegisterCan.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the hyperlink's target through the shell.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;
            string url = hyperlink.NavigateUri.ToString();
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
        }

        private void Hyperlink_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;
            hyperlink.Foreground = Brushes.Red;
        }

        private void Hyperlink_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;
            hyperlink.Foreground = Brushes.White;
        }
        /// <summary>
        /// Keeps a column from being dragged narrower than 30 pixels.
        /// </summary>
        private void TitleListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Ensure that the column width doesn't shrink too small
            Thumb header = e.OriginalSource as Thumb;
            if (header == null) return;

            GridViewColumnHeader headerRectangle = header.TemplatedParent as GridViewColumnHeader;
            if (headerRectangle != null)
            {
                if (headerRectangle.Column.ActualWidth < 30)
                {
                    headerRectangle.Column.Width = 30;
                }
                
            }

        }

        /// <summary>
        /// Restores the previously highlighted row to its critical or default colour, turns the new
        /// row white and fills the detail panel. The release time is stored in seconds since
        /// App.ORIGINAL_DATETIME.
        /// </summary>
        private void ItemListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (itemList.Count <= 0)
            {
                return;
            }
            int selectIndex = ItemListView.SelectedIndex;
            string critical = mui.GetString("ID_Severity_Column_Critical");
            if (lastSelectIndex >= 0)
            {
                
                if (itemList[lastSelectIndex].Severity == critical)
                {
                    itemList[lastSelectIndex].FontColor = new SolidColorBrush(Color.FromRgb(57,134,158));
                }
                else
                {
                    itemList[lastSelectIndex].FontColor = new SolidColorBrush(Color.FromRgb(89, 87, 87));
                }
            }
            if (selectIndex >= 0)
            {
                lastSelectIndex = selectIndex;
                itemList[selectIndex].FontColor = Brushes.White ;
                UpdateItem selectItem = itemList[selectIndex];

                DetailNameTextBlock.Text = selectItem.Name;
                DetailVersionTextBlock.Text = mui.GetString("ID_Version") + ":" + selectItem.Version;
                DateTime dateTime = App.ORIGINAL_DATETIME + new TimeSpan(0, 0, selectItem.ReleaseTime);
                DetailDateTextBlock.Text = mui.GetString("ID_Publish_Time") + ":" + dateTime.ToString("yyyy/MM/dd"); 
                DetailDescriptionTextBlock.Text = selectItem.Detail;
                DetailStackPanel.Visibility = Visibility.Visible;
            }

            
        }
        /// <summary>
        /// Space toggles the checkbox of the highlighted row.
        /// </summary>
        private void ItemListView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space)
            {
                int selectIndex = ItemListView.SelectedIndex;     
                if (selectIndex >= 0)                          
                {
                    if (itemList[selectIndex].FirstColumn.IsChecked==true)
                    {
                        itemList[selectIndex].FirstColumn.IsChecked = false; 
                    }
                    else
                    {
                        itemList[selectIndex].FirstColumn.IsChecked = true; 
                    }                                                        
                }                               
            }
        }
        /// <summary>
        /// Sorts by the clicked column, recognised by comparing its header with the localised
        /// column titles. It then finds the highlighted row again by name, so lastSelectIndex stays
        /// on the same item after the reorder. A header matching none of the titles passes an empty
        /// key to SortBy.
        /// </summary>
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            
            if (e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumn clickColumn = (e.OriginalSource as GridViewColumnHeader).Column;

                if (clickColumn != null)
                {
                    string sortBy = "";
                    if (lastSelectIndex >= 0)
                    {
                        previousName = itemList[lastSelectIndex].Name;
                    }
                    if (clickColumn.Header.ToString() == mui.GetString("ID_UpdateList_Severity"))
                    {
                        sortBy = "Severity";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_UpdateList_Item"))
                    {
                        sortBy = "Name";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_UpdateList_Size"))
                    {
                        sortBy = "Size";
                    }
                    itemList.SortBy(sortBy);
                    if (lastSelectIndex >= 0)
                    {
                        for (int i = 0; i < itemCount; i++)
                        {
                            if (itemList[i].Name == previousName)
                            {
                                lastSelectIndex = i;
                                break;
                            }
                        }
                    }
                    ItemListView.Items.Refresh(); 
                }
            }
        }

        #endregion

        #region UpdateSettings
        // Update Setting for Critical, Recommended, Check Update and AutoInstall
        // Save value
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Back to Main State
            GoToMainPage();
            // Saves the combo-box choices. Critical and recommended store their indexes directly;
            // the other three map indexes to enum values, and unmatched indexes fall back to
            // Frequency.None, Day.EveryDay and Time.Twelve. The App's task schedule is then
            // rebuilt from the new values.
            criticalUpdateValue = CriticalUpdateComboBox.SelectedIndex;
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Critical_Update", CriticalUpdateComboBox.SelectedIndex);
            recommendedUpdateValue = RecommendedUpdateComboBox.SelectedIndex;
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Recommended_Update", RecommendedUpdateComboBox.SelectedIndex);
            // Save Check Update Time
            int checkUpdateTimeSelectIndex = CheckUpdateComboBox.SelectedIndex;
            switch (checkUpdateTimeSelectIndex)          
            {
                case 0:
                    frequency = Frequency.EveryDay;
                    break;
                case 1:
                    frequency = Frequency.Every3Days;
                    break;
                case 2:
                    frequency = Frequency.EveryWeek;
                    break;
                case 3:
                    frequency = Frequency.Every2Weeks;
                    break;
                case 4:
                    frequency = Frequency.EveryMonth;
                    break;
                case 5:
                    frequency = Frequency.Every2Months;
                    break;
                default:
                    frequency = Frequency.None;
                    break;
            }
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Frequency", (int)frequency);
            // Save Scheduled AutoInstall Date
            int scheduleInstallDateSelectIndex = InstallDateComboBox.SelectedIndex;
            switch (scheduleInstallDateSelectIndex)      
            {
                case 0:
                    day = Day.EveryDay;
                    break;
                case 1:
                    day = Day.EverySunday;
                    break;
                case 2:
                    day = Day.EveryMonday;
                    break;
                case 3:
                    day = Day.EveryTuesday;
                    break;
                case 4:
                    day = Day.EveryWednesday;
                    break;
                case 5:
                    day = Day.EveryThursday;
                    break;
                case 6:
                    day = Day.EveryFriday;
                    break;
                case 7:
                    day = Day.EverySaturday;
                    break;
                default:
                    day = Day.EveryDay;
                    break;
            }
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Day", (int)day);
            // Save Scheduled AutoInstall Time
            int scheduleInstallTimeSelectIndex = InstallTimeComboBox.SelectedIndex;
            switch (scheduleInstallTimeSelectIndex)      
            {
                case 0:
                    time = Time.Zero;
                    break;
                case 1:
                    time = Time.One;
                    break;
                case 2:
                    time = Time.Two;
                    break;
                case 3:
                    time = Time.Three;
                    break;
                case 4:
                    time = Time.Four;
                    break;
                case 5:
                    time = Time.Five;
                    break;
                case 6:
                    time = Time.Six;
                    break;
                case 7:
                    time = Time.Seven;
                    break;
                case 8:
                    time = Time.Eight;
                    break;
                case 9:
                    time = Time.Nine;
                    break;
                case 10:
                    time = Time.Ten;
                    break;
                case 11:
                    time = Time.Eleven;
                    break;
                case 12:
                    time = Time.Twelve;
                    break;
                case 13:
                    time = Time.Thirteen;
                    break;
                case 14:
                    time = Time.Fourteen;
                    break;
                case 15:
                    time = Time.Fifteen;
                    break;
                case 16:
                    time = Time.Sixteen;
                    break;
                case 17:
                    time = Time.Seventeen;
                    break;
                case 18:
                    time = Time.Eighteen;
                    break;
                case 19:
                    time = Time.Nineteen;
                    break;
                case 20:
                    time = Time.Twenty;
                    break;
                case 21:
                    time = Time.TwentyOne;
                    break;
                case 22:
                    time = Time.TwentyTwo;
                    break;
                case 23:
                    time = Time.TwentyThree;
                    break;
                default:
                    time = Time.Twelve;
                    break;
            }
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Time", (int)time);

            ((App)System.Windows.Application.Current).SetTaskSchedule();
        }
        // Give up all change
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Discards unsaved edits by reloading the combo boxes from the registry.
            GoToMainPage();
            CheckRegistryValues();
            RefreshMainPage();
        }

        #endregion

        #region Trigger by other behavior

        private void CancelCheckButton_Click(object sender, RoutedEventArgs e)
        {
            // Aborts the running load, then returns to the main page with both check buttons
            // usable.
            if (loadItemsThread != null)
            {
                loadItemsThread.Abort();
            }
            CheckUpdateButton.IsEnabled = true;
            CheckUpdateAtOnceButton.IsEnabled = true;
            GoToMainPage();
            RefreshMainPage();
        }
        private void OKCheckButton_Click(object sender, RoutedEventArgs e)
        {
            GoBackToPreviousPage();
        }
        // Do install
        public void InstallUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // A non-null sender means a user click, which always shows error messages;
            // programmatic calls keep the App's current choice.
            if (sender != null)
            {
                ((App)System.Windows.Application.Current).hideErrorMsg = false;
            }
            // Enters the installing state. The App's check timer interval drops to 1000 until
            // DeleteTempRegValue, or the empty-selection path below, restores 10000.
            isUpdating = true;
            GoToMainPage();
            ((App)System.Windows.Application.Current).checkTimeTimer.Interval = 1000;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            MainPageCanvas.Visibility = Visibility.Visible;
            WorkingCan.Visibility = Visibility.Visible;
            NoUpdateCan.Visibility = Visibility.Hidden;
            CheckingCan.Visibility = Visibility.Hidden;
            ProgressBarCanvas.Visibility = Visibility.Visible;
            SetCriticalNotice(true);
            UpdateSettingButton.IsEnabled = false;
            CheckLogsHyperlink.IsEnabled = false;
            CriticalLabel.IsEnabled = false;
            OptionLabel.IsEnabled = false;
            // The count comes from the checkboxes. GetSelectItems later copies items only if
            // selectItemIndexList has the same size.
            selectItemCount = itemList.GetSelectCount();
            if (selectItemCount == 0)
            {
                // Nothing to install: the window leaves the updating state it was just put in.
                isUpdating = false;
                ((App)System.Windows.Application.Current).checkTimeTimer.Interval = 10000;
                RefreshMainPage();
                return;
            }
            else
            {                                                                                     // Self Update Case                              
                // When the updater's own item is among at least two selected items, the count goes
                // to a text file, LastCheckTime is removed and the mode is saved, so the updater
                // that runs next can resume with the right totals.
                if(selfUpdateExist && selectItemCount >=2)                                        
                {                                                                                 
                   if (File.Exists(updateInfoTextPath))                                           
                   {                                                                              
                       File.Delete(updateInfoTextPath);                                           
                   }                                                                              
                   if (!Directory.Exists(updateInfoFolderPath))                                   
                   {                                                                              
                       Directory.CreateDirectory(updateInfoFolderPath);                           
                   }                                                                              
                    using (StreamWriter sw = File.CreateText(updateInfoTextPath))                 
                    {                                                                             
                        sw.WriteLine(selectItemCount.ToString()); 
                        sw.Close();
                    }                                                                        
                    //Delete Last check time activate value                                    
                    RegistryKey r_DelLastCheckTime = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
                    if (r_DelLastCheckTime != null)
                    {                                                                                   
                       // With LastCheckTime removed, RefreshMainPage shows no last check time
                       // until the next check stores one.
                       int val = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", int.MinValue);
                       if (val != Int32.MinValue)
                       {
                          r_DelLastCheckTime.DeleteValue("LastCheckTime");
                       }
                    }                                                                                   
                    SaveRunningMode();                                                                          
                }                                                                                               
                //Set RegistryValues
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", 0);
                // These values let DoKeepUpdate and GetUpdateList resume after an interruption;
                // UpdateCallback advances UpdateCount as items install.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", selectItemCount);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", itemCount);
                // The checkboxes stay locked until the list is reloaded after the install.
                DisableCheckBox();
                SetLoadingState(true);
                updateThread = new Thread(UpdateThreadStart);
                updateThread.Start();
            }
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        //Cancel the current install
        private void CancelInstallButton_Click(object sender, RoutedEventArgs e)
        {
            // A running install is cancelled only after the user confirms; isUpdateCancel freezes
            // the progress display meanwhile.
            if (updateThread != null && updateThread.IsAlive)
            {
                string cofirmContent = mui.GetString("ID_CANCEL_CONFIRM");
                string windowTitle = mui.GetString("ID_Window_Title");
                MessageBoxResult result = MessageBox.Show(this, cofirmContent, windowTitle, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    isUpdateCancel = true;
                    UpdateWrapper.CancelUpdate();

                }
            }
            // Join blocks the UI thread until the worker exits. The list is then cleared and
            // reloaded through the Dispatcher.
            updateThread.Join();
            isUpdateCancel = false;
            itemList.ClearList();
            SetLoadingState(false);
            object[] args = { true };
            RefreshAfterUpdateDelegate loadFinal = new RefreshAfterUpdateDelegate(RefreshAfterUpdate);
            this.Dispatcher.BeginInvoke(loadFinal, args);
        }
        // Check Update
        public void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Same sender rule as InstallUpdateButton_Click.
            if (sender !=null)
            {
                ((App)System.Windows.Application.Current).hideErrorMsg = false;
            }
            // Goto Checking page
            GoToCheckUpdatePage();

            //Stop the current check update progress and start a new one
            RefreshAfterUpdate(false);
            // Kept disabled until a result handler or another button re-enables it.
            CheckUpdateAtOnceButton.IsEnabled = false;
        }
        
        // Selected  Item  OK
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // When the updater's own item is available it must be checked. Otherwise a message
            // explains this and the install does not start.
            if (selfUpdateExist)
            {
                Boolean containSelfUpdate = false;
                foreach (UpdateItem eachItem in itemList)
                {
                    if (eachItem.Name == selfUpdateString&& 
                        eachItem.Name.ToLower().Contains("test item") == false&&
                        !eachItem.Name.Contains("测试")&&!eachItem.Name.Contains("測試"))
                    {
                        containSelfUpdate = eachItem.FirstColumn.IsChecked == true;
                        break;
                    }
                }
                if (containSelfUpdate == false)
                {
                    string containSelfUpdateContent = mui.GetString("ID_ERROR_NEW_LIVEUPDATE");
                    string windowTitle = mui.GetString("ID_Window_Title");
                    MessageBoxResult msgResult = MessageBox.Show(this, containSelfUpdateContent, windowTitle, MessageBoxButton.OK);
                    if (msgResult == MessageBoxResult.OK)
                    {
                        return;
                    }
                }
            }
            
            // The checkbox state becomes the committed selection before installing.
            SaveSelectedItems();
            RefreshMainPage();
            GoToMainPage();
            InstallUpdateButton_Click(null,null);          
        }
        // Selected Item Cancel
        private void CancelSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Discards checkbox edits by restoring them from the committed selection.
            CheckSelectItems();
            RefreshMainPage();
            GoToMainPage();
        }

        //UpdateInfo hyper link
        private void UpdateListHyperlink_Click(object sender, RoutedEventArgs e)
        {
            GoToUpdateListPage();
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        //format of when hyperlink_click,only one process of showing logs will be executed        
        public void CheckLogsHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // Keeps a single log window. A new one is created the first time or after the previous
            // one has closed (IsLoaded false); otherwise the existing one is restored and
            // activated.
            if (logWindow == null)
            {
                logWindow = new LogWindow_large( this);
                logWindow.Title = mui.GetString("ID_Window_Title");
                logWindow.Show();
            }
            else if (logWindow.IsLoaded == false)
            {
                logWindow = new LogWindow_large(this);
                logWindow.Title = mui.GetString("ID_Window_Title");
                logWindow.Show();
            }
            else
            {
                logWindow.WindowState = WindowState.Normal;
                logWindow.Activate();
            }

            CheckUpdateAtOnceButton.IsEnabled = true;
        }  
        #endregion
        #region Layout Control 
        private void GoBackToPreviousPage()
        {
            // Unlisted pages, such as Checking, fall back to the main page.
            switch (pageFlag)
            {
                case (int)PageFlags.Main:
                    GoToMainPage();
                    break;
                case (int)PageFlags.UpdateList:
                    GoToUpdateListPage();
                    break;
                case (int)PageFlags.AutoUpdate:
                    GoToUpdateSettingPage();
                    break;
                default:
                    GoToMainPage();
                    break;
            }
        }
        public void GoToMainPage()
        {
            // Only the three top-level canvases change; the sub-canvases inside the main page keep
            // their state.
            MainPageCanvas.Visibility = Visibility.Visible;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            SetCriticalNotice(true);
            pageFlag = (int)PageFlags.Main;
        }
        public void GoToUpdateListPage()
        {
            // Opening the list clears the highlight and resyncs the checkboxes with the committed
            // selection.
            ItemListView.SelectedIndex = -1;
            CheckSelectItems();
            MainPageCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Visible;
            pageFlag = (int)PageFlags.UpdateList;
            lastSelectIndex = -1;
        }
        /// <summary>
        /// Shows the checking view and hides the critical notice while a load runs.
        /// </summary>
        public void GoToCheckUpdatePage()
        {
            MainPageCanvas.Visibility = Visibility.Visible;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            NoUpdateCan.Visibility = Visibility.Hidden;
            WorkingCan.Visibility = Visibility.Hidden;
            CheckingCan.Visibility = Visibility.Visible;
            SetCriticalNotice(false);
            pageFlag = (int)PageFlags.Checking;
        }
        private void GoToUpdateSettingPage()
        {
            // Leaving the list page for settings discards uncommitted checkbox edits.
            if (pageFlag == (int)PageFlags.UpdateList)
            {
                CheckSelectItems();
            }
            MainPageCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Visible;
            pageFlag = (int)PageFlags.AutoUpdate; 
        }
        /// <summary>
        /// selectItemIndexList holds updateItems indexes, which each checkbox keeps as its
        /// DataContext.
        /// </summary>
        private void CheckSelectItems()
        {            
            // Each checkbox is checked exactly when its DataContext position is in the committed
            // list.
            if (itemList.Count > 0)     
            {
                for (int i = 0; i < itemList.checkBoxList.Count; i++)
                {
                    if (selectItemIndexList.Contains((int)itemList.checkBoxList[i].DataContext))
                    {
                        itemList.checkBoxList[i].IsChecked = true;
                    }
                    else
                    {
                        itemList.checkBoxList[i].IsChecked = false;
                    }
                }
            }                            
        }
        /// <summary>
        /// Inverse of CheckSelectItems: rebuilds the committed list from the checked boxes, in
        /// checkbox order.
        /// </summary>
        private void SaveSelectedItems()
        {
            selectItemIndexList.Clear();
            if (itemList.Count>0)
            {
                for (int i = 0; i < itemList.checkBoxList.Count; i++)
                {
                    if (itemList.checkBoxList[i].IsChecked == true)
                    {
                        selectItemIndexList.Add((int)itemList.checkBoxList[i].DataContext);
                    }
                }
            }
        }
        #endregion

        #region HandleErrorMessage
        //Make us can only see our MsgWindow not other application
        private void Window_Activated(object sender, EventArgs e)
        {
            if (msgRef != null)
            {
                msgRef.Activate();
            }
        }
        //Disable AutoCheck and AutoInstall feature if User clicked on our UI
        private void Window_Deactivated(object sender, EventArgs e)
        {
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        //Show ErrorMessage in laguage that user selected
        private void ShowErrorMessage(string content)
        {
            //When error appear, we can't let user click any button on MainWindow except close button, cause it is a Modal Dialog,so it's make ErrorMessage bug-freely
            //when MsgWindow is showing, we need you to make sure that user can't use other child/refer to our ItemList or something else inappropriate, to avoid any exception
            if (msgRef != null)
            {
                // Only one error window at a time; later messages are dropped while it is open.
                return ;
            }
            //If info tip is disable by consumer, we had return here.
            if (((App)System.Windows.Application.Current).hideErrorMsg)
            {
                return;
            }
            //While MsgWindow is showing, the gray mask covers the MainWindow.
            GrayMask.Visibility = Visibility.Visible;
            // Disabling the window blocks every control until RecoveryFromErrorMessage runs.
            this.IsEnabled = false;
            //Let's create the MsgWindow, after user recieved the inform, the click the Confirm button, the following things happend.
            ErrorMsg_large msgWindow = new ErrorMsg_large(this, content);
            msgWindow.Show();
            msgRef = msgWindow;
        }

        //When error recovery, recovery all we did.
        public void RecoveryFromErrorMessage()
        {
            // Reverses ShowErrorMessage and applies any link enabling that RefreshMainPage
            // deferred.
            msgRef = null;
            this.IsEnabled = true;
            GrayMask.Visibility = Visibility.Hidden;
            if (needEnableLink)
            {
                UpdateSettingButton.IsEnabled = true;                            
                CheckLogsHyperlink.IsEnabled = true;                                        
                CriticalLabel.IsEnabled = true;                                   
                OptionLabel.IsEnabled = true;                                     
                needEnableLink = false;     
            }
        }
        #endregion

        //Set Critical Hotfix Notice
        private void SetCriticalNotice(bool shown)        
        {                                                 
            // The notice is visible only when shown is true and criticalUpdateValue is 0. It sits
            // at y 243 over the no-updates view or at y 381 over the working view; otherwise it is
            // moved to -1 and hidden.
            if (!shown || criticalUpdateValue != 0) // criticalUpdateBeh =0 means Auto Update. mean user selected auto check     
            {                                         
                Canvas.SetTop(CriticalNotice, -1);    
                CriticalNotice.Visibility = Visibility.Hidden;  
            }
            else
            {                                                
                if (NoUpdateCan.Visibility == Visibility.Visible)
                {
                    Canvas.SetTop(CriticalNotice, 243);
                    CriticalNotice.Visibility = Visibility.Visible;
                }
                else if (WorkingCan.Visibility == Visibility.Visible)     
                {                                     
                    Canvas.SetTop(CriticalNotice, 381);   
                    CriticalNotice.Visibility = Visibility.Visible;
                }                                     
                else                                  
                {                                     
                    Canvas.SetTop(CriticalNotice, -1);
                    CriticalNotice.Visibility = Visibility.Hidden;
                }                                     
            }                                         
        }                                                 

    }
}
