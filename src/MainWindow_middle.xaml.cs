/*
 * Drives the update client's main window: it loads the list of upgradable items from UpdateWrapper
 * on worker threads, shows them as checkable rows, installs the checked ones with live progress,
 * and keeps schedule settings and install progress in the product's HKLM registry key. Worker
 * threads reach the UI through Dispatcher calls, or by posting private messages to hwnd, which
 * WndProc (hooked in MainWindow_Loaded) handles on the UI thread. updateItems/itemCount, the
 * select counters and the registry values UpdateCount, SelectCount, TotalItemCount and
 * CurrentUpdate are shared between those threads and let DoKeepUpdate resume an install the engine
 * still reports as running. The pages are canvases switched by the GoTo* methods, and pageFlag
 * records which one is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using LiveUpdate.Interop;
using System.Security.Policy;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using Message = System.Windows.Forms.Message;


namespace LiveUpdate
{
    public partial class MainWindow_middle : Window
    {
        /// <summary>
        /// Delegate shapes used to hand work from worker threads and engine callbacks to the UI
        /// thread through Dispatcher.Invoke or BeginInvoke; each wraps a method of this class.
        /// </summary>
        private delegate void RefreshAfterUpdateDelegate(bool forceRefresh);
        private delegate void RefreshProgressBarDelegate(bool isUpdate, string name, int percentage);
        private delegate void RefreshAfterLoadDelegate();
        private delegate void HideMessageButtonDelegate();
        private delegate void AdvertisementCheckDelegate(bool canNavigator ,string url);

        /// <summary>
        /// Text file holding the selected-item count, written by InstallUpdateButton_Click when the
        /// self-update item is installed with others; the incomplete-updates branch of WndProc
        /// reads it back into SelectCount and then deletes it.
        /// </summary>
        private const string updateInfoTextPath = @"C:\ProgramData\BRIVERIA\BRIVERIA Live Update\updateInfo.txt";
        /// <summary>
        /// Folder of updateInfoTextPath; it is created before the file is written if it does not
        /// exist yet.
        /// </summary>
        private const string updateInfoFolderPath = @"C:\ProgramData\BRIVERIA\BRIVERIA Live Update";

        /// <summary>
        /// Full width of LoadingBarImage; a percentage p is drawn as progressBarLength * p / 100 in
        /// integer math, so 50% gives 53650 / 100 = 536.
        /// </summary>
        private const int progressBarLength = 1073;
        public const string MUI_FILENAME = "Lang.ini";
        /// <summary>
        /// Private message IDs that the worker threads post to hwnd when they finish; WndProc
        /// compares msg against them, and wParam carries the worker's result code (zero for the
        /// previous-items message).
        /// </summary>
        private const int WM_LOADITEMSTHREADOVER = 0x464;
        private const int WM_UPDATETHREADOVER = 0x4C8;
        private const int WM_KEEPUPDATETHREADOVER = 0x52C;
        private const int WM_LOADPREVIOUSITEMSTHREADOVER = 0x590;

        /// <summary>
        /// Number of SwItem slots of updateItems in use; derived from the byte size the engine
        /// reports, rounded up to whole items, and stored in the registry as TotalItemCount.
        /// </summary>
        private int itemCount; 
        /// <summary>
        /// Raw items from the engine or restored from disk; list rows and the selection list refer
        /// to entries by their position in this array.
        /// </summary>
        private SwItem[] updateItems;
        /// <summary>
        /// Row collection bound to ItemListView; its counts and checkboxes drive the main page and
        /// the install buttons.
        /// </summary>
        private UpdateItemList itemList;
        /// <summary>
        /// Positions in updateItems of the rows the user has committed as selected; GetSelectItems
        /// copies these entries for the engine, and SetInstallButtonState enables installing only
        /// while the list is non-empty.
        /// </summary>
        private List<int> selectItemIndexList = new List<int>();
        /// <summary>
        /// Worker threads; CloseMainWindow aborts every one still alive, and RefreshAfterUpdate
        /// checks the load and update threads before starting a new load.
        /// </summary>
        public Thread loadItemsThread;
        public Thread loadPreviousItemsThread;
        public Thread updateThread;
        private Thread registerThread;
        private Thread advertisementCheckThread;

        /// <summary>
        /// updateItemCount counts distinct item names seen by UpdateCallback, selectItemCount is
        /// how many items the install covers; together they form the "(n/m)" status text and are
        /// mirrored in UpdateCount and SelectCount.
        /// </summary>
        private int updateItemCount;
        private int selectItemCount;
        /// <summary>
        /// Passed to every UpdateWrapper load and install call; false also shows DebugTextBlock and
        /// switches UpdateThreadStart to its alternate mode argument.
        /// </summary>
        private bool isReleaseMode;
        /// <summary>
        /// Set by the install workers just before they post their finish message;
        /// RefreshAfterUpdate and RefreshCountInfo use it to show the finished text, and a new
        /// selection or hiding the window clears it.
        /// </summary>
        private bool isUpdateFinish;

        /// <summary>
        /// needReboot and hasInstalledTools are set from the install result bitmask in
        /// ActionAfterUpdate and read through NeedReboot and HasInstalled.
        /// </summary>
        private bool needReboot;
        /// <summary>
        /// True between the user confirming a cancel and the update thread finishing;
        /// ProgressBarCallBack then leaves the status text and the bar untouched.
        /// </summary>
        private bool isUpdateCancel;
        /// <summary>
        /// Current page: 0 main, 1 update list, 2 settings, 3 checking; GoBackToPreviousPage maps
        /// it back to a GoTo* call and treats 3 like 0.
        /// </summary>
        public int pageFlag;
        private bool hasInstalledTools;
        private bool isUpdating;
        /// <summary>
        /// Set by RefreshItemLists when the list holds the client's own update item, whose row name
        /// is kept in selfUpdateString.
        /// </summary>
        private bool selfUpdateExist;
        /// <summary>
        /// Row currently painted as selected in ItemListView, or -1; SelectionChanged repaints it
        /// when another row is chosen and column sorting tracks its new position.
        /// </summary>
        private int lastSelectIndex = -1;
        private MUI.MUIString mui;
        /// <summary>
        /// Settings cached from the registry by CheckRegistryValues and SaveButton_Click and read
        /// by App through the getters below.
        /// </summary>
        private int retryCount;
        private int lastCheckTimeValue;
        private int criticalUpdateValue;
        private int recommendedUpdateValue;
        private Frequency frequency;
        private Day day;
        private Time time; 
        /// <summary>
        /// Download phase counter shown as the first number of "(n/m)"; it starts at 1 because the
        /// first name reported is already the first item.
        /// </summary>
        private int downloadItemCount=1;
        /// <summary>
        /// Last name reported by the download callback, so a change of name counts as the next
        /// item; column sorting also stores the selected row's name here.
        /// </summary>
        private string previousName="";
        /// <summary>
        /// IDs of two named messages obtained in MainWindow_Loaded; they stay zero until then.
        /// </summary>
        private uint WM_SHOWALUWINDOW;
        private uint WM_APP_SHUTDOWN;

        /// <summary>
        /// Localized prefixes for UpdatePercentLabel, filled once in Init so the progress callback
        /// does not look them up on every call.
        /// </summary>
        private string updateStr = "";
        private string downloadStr = "";

        /// <summary>
        /// Window handle used as the target of every PostMessage; zero until MainWindow_Loaded, and
        /// LoadPreviousItems waits for it to change.
        /// </summary>
        IntPtr hwnd = IntPtr.Zero;
        public LogWindow_middle logWindow;
        private string selfUpdateString = "";
        private bool isSpecialUpdate;
        /// <summary>
        /// Error dialog currently open, or null; a non-null value stops ShowErrorMessage from
        /// opening a second one and lets Window_Activated bring it to the front.
        /// </summary>
        private ErrorMsg_middle msgRef = null;

        private bool testValue = true;

        /// <summary>
        /// Standard Win32 power-broadcast message with its suspend and resume event codes, and the
        /// display-change message, handled in WndProc.
        /// </summary>
        private int WM_POWERBROADCAST = 0x218;
        private int PBT_APMSUSPEND = 0x0004;
        private int PBT_APMRESUMESUSPEND = 0x0007;
        private int WM_DISPLAYCHANGE = 0x007E;
        /// <summary>
        /// Set when RefreshMainPage runs while an error dialog has the window disabled, so
        /// RecoveryFromErrorMessage re-enables the page links afterwards.
        /// </summary>
        private bool needEnableLink = false;
        /// <summary>
        /// False when DoKeepUpdate finds UpdateCount or SelectCount missing; progress then shows
        /// names without "(n/m)" and draws the update bar nearly full.
        /// </summary>
        private bool isValueExist = true;

        /// <summary>
        /// Builds the window state in Init, then shows the register panel only while UpdateWrapper
        /// reports no registration.
        /// </summary>
        public MainWindow_middle(bool isRelease)
        {
            isReleaseMode = isRelease;
            this.Init();
            if (UpdateWrapper.IsRegistered())
                RegisterCan.Visibility = Visibility.Hidden;
            else
                RegisterCan.Visibility = Visibility.Visible;
            // When the engine has no install running, the progress area and main buttons are reset
            // to their idle state; otherwise they stay as Init left them for DoKeepUpdate.
            if (!UpdateWrapper.IsUpdating())
            {
                this.SetLoadingState(false);
            }
            
        }

        /// <summary>
        /// Returns both counts from itemList, or zero for both when the list has not been created
        /// yet.
        /// </summary>
        public void GetCriticalAndRecommendedCount(ref int criticalCount,ref int recommendedCount)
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
        public bool IsSpecialUpdate()
        {
            return isSpecialUpdate;
        }

        public void SetSpecialUpdate(bool isSpecial)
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

        /// <summary>
        /// The settings getters return the raw enum values as stored in the registry, not the combo
        /// box positions that show them.
        /// </summary>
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

        public bool NeedReboot()
        {
            return needReboot;
        }

        public bool HasInstalled()
        {
            return hasInstalledTools;
        }

        public bool IsUpdating()
        {
            return isUpdating;
        }
        /// <summary>
        /// Does nothing when UpdateWrapper.IsMetroMode() is true or before the Loaded handler has
        /// set mainWindowLoaded; otherwise sizes the window by the App's DPI factor and restores it
        /// from minimized.
        /// </summary>
        public void ShowMainWindow()
        {
            if (UpdateWrapper.IsMetroMode())
                return;
            if (!((App)Application.Current).mainWindowLoaded)
                return;
            
            // The base size is scaled by DpiRate, so a rate of 0.5 gives 900 by 624.6.
            this.Width =  1800.00 * ((App)Application.Current).DpiRate;
            this.Height = 1249.2 *((App)Application.Current).DpiRate;
            this.Show();
            this.WindowState = WindowState.Normal;
            
        }
        /// <summary>
        /// Hooks WndProc into the window's HwndSource so posted messages reach it, and records hwnd
        /// for the worker threads.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource source = (HwndSource)HwndSource.FromVisual(this);
            source.AddHook(new HwndSourceHook(WndProc));
            hwnd = source.Handle;
            // Message IDs for two fixed names are obtained through
            // Win32Natives.RegisterAdvancedMessage; WndProc compares incoming messages against
            // them.
            WM_SHOWALUWINDOW = Win32Natives.RegisterAdvancedMessage(hwnd,"Show BRIVERIA LiveUpdate Window Message");
            WM_APP_SHUTDOWN = Win32Natives.RegisterAdvancedMessage(hwnd, "Shutdown BRIVERIA LiveUpdate Window Message");
 
            ((App)Application.Current).mainWindowLoaded = true;
        }
    
        /// <summary>
        /// Runs on the UI thread for every window message; it handles the worker finish messages,
        /// the named show and shutdown messages, power and display changes and two literal command
        /// codes, and it never sets handled, so every message also reaches default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // A load started by LoadItemsThreadStart has finished: the rows are rebuilt from
            // updateItems whatever the result, then the result code decides what else happens.
            if (msg == WM_LOADITEMSTHREADOVER)
            {
                
                this.RefreshItemLists();
                this.EnableCheckBox();
                this.SetInstallButtonState();
                this.RefreshMainPage();
                
                // Only a successful load or an empty result is persisted: ItemRestore in Create
                // mode rewrites the saved list and TotalItemCount, and the check time is recorded
                // before App reschedules.
                if ((int)wParam == ((int)Win32.SUCCESS) || (int)wParam == (int)Win32.NO_UPDATE_ITEMS_AVAILABLE)
                {
                    ItemRestore itemRestore = new ItemRestore(System.IO.FileMode.Create, false);

                    if (itemRestore != null)
                    {
                        itemRestore.RecordItems(updateItems, itemCount);
                        itemRestore.Complete();
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", itemCount);
                    }
                    // Times are stored as whole seconds since App.ORIGINAL_DATETIME; a check made
                    // 90 seconds after that origin stores 90.
                    TimeSpan diff = DateTime.Now - App.ORIGINAL_DATETIME;
                    this.lastCheckTimeValue = (int)diff.TotalSeconds;
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", this.lastCheckTimeValue);
                    
                    ((App)Application.Current).SetTaskSchedule();
                }

                // Success, an empty result and a reboot-detected result return to the main page;
                // buffer, connection and disk errors show a localized message and re-enable both
                // check buttons so the user can retry.
                switch ((uint)wParam)
                {
                    case (uint)Win32.SUCCESS:
                    case (uint)Win32.NO_UPDATE_ITEMS_AVAILABLE:
                    case (uint)Win32.ALUS_REBOOT_DETECTED:
                        this.GoToMainPage();
                        break;
                    case (uint)Win32.ALUS_ERROR_BUFFER_NOT_ENOUGH:
                        this.ShowErrorMessage(mui.GetString("ID_Error_Insufficient_Buffer"));
                        this.CheckUpdateAtOnceButton.IsEnabled = true;
                        this.CheckUpdateButton.IsEnabled = true;
                        break;
                    case (uint)Win32.ALUS_ERROR_OPEN_INTERNET:
                        this.ShowErrorMessage(mui.GetString("ID_Error_Fail_Connect_Sever"));
                        this.CheckUpdateAtOnceButton.IsEnabled = true;
                        this.CheckUpdateButton.IsEnabled = true;
                        break;
                    // The engine reports an unfinished install: if it is still running,
                    // SelectCount is restored from the text file (each line overwrites it, so the
                    // last one counts, with UpdateCount forced to 1) and the install is resumed;
                    // otherwise an error is shown.
                    case (uint)Win32.UPDATECENTER_INCOMPLETE_UPDATES_DETECTED:
                        if (UpdateWrapper.IsUpdating())
                        {
                            if (File.Exists(updateInfoTextPath))
                            {
                                using (StreamReader rightValue = new StreamReader(updateInfoTextPath))
                                {
                                    String line;
                                    while ((line = rightValue.ReadLine()) != null)
                                    {
                                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", 1);
                                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", int.Parse(line));
                                    }
                                }

                                // The file is deleted after use so a later start does not read a
                                // stale count.
                                File.Delete(updateInfoTextPath);
                            }

                            this.DoKeepUpdate();
                        }
                        else
                        {
                            this.ShowErrorMessage(mui.GetString("ID_Error_Incomplete_Update"));
                            this.CheckUpdateAtOnceButton.IsEnabled = true;
                            this.CheckUpdateButton.IsEnabled = true;
                        }
                        break;
                    case (uint)Win32.ALUS_ERROR_DISK_FULL:
                        this.ShowErrorMessage(mui.GetString("ID_Error_Diskfull"));
                        this.CheckUpdateAtOnceButton.IsEnabled = true;
                        this.CheckUpdateButton.IsEnabled = true;
                        break;
                    
                    default:
                        this.GoToMainPage();
                        break;
                }
                // An automatic install that App asked for runs once, after the list is loaded, and
                // the request flag is then cleared.
                if(((App)Application.Current).needInstall)
                {
                    ((App)Application.Current).CheckAutoInstall(false);
                    ((App)Application.Current).needInstall = false;
                }
            }

            else if (msg == WM_LOADPREVIOUSITEMSTHREADOVER)
            {
                // Posted by LoadPreviousItems after the saved list was restored at startup; the
                // install is only resumed if the engine still reports one running.
                if (UpdateWrapper.IsUpdating())
                {
                    this.DoKeepUpdate();
                    
                }
            }

            else if (msg == WM_UPDATETHREADOVER || msg == WM_KEEPUPDATETHREADOVER)
            {
                // An install worker has finished, and wParam holds the engine result bitmask
                // passed through ActionAfterUpdate.
                uint updateReturn = (uint)wParam;
                bool isSelf = false;

                // isSelf tells whether the client's own update row is checked; the loop stops at
                // the first row whose name matches selfUpdateString.
                foreach (UpdateItem item in itemList)
                {
                    if (item.Name == this.selfUpdateString)
                    {
                        isSelf = item.FirstColumn.IsChecked == true ? true : false;
                        break;
                    }
                }
                // Values below Win32.ERROR are treated as flag sets; (x | F) == x holds when every
                // bit of F is set in x, e.g. x = 6 with F = 2 gives 6 (set) but F = 8 gives 14
                // (not set).
                if (updateReturn < Win32.ERROR)
                {
                    // After tools or firmware were installed, or when the self-update was chosen,
                    // RebootOrShutdown is set to 0 and the list is saved, so the next
                    // GetUpdateList revalidates the saved items with the engine.
                    if ((updateReturn | Win32.ALUS_SYS_TOOLS_INSTALLED) == updateReturn || (updateReturn | Win32.ALUS_FIRMWARE_INSTALLED) == updateReturn || isSelf == true)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RebootOrShutdown", 0);
                        ItemRestore itemRestore = new ItemRestore(System.IO.FileMode.Create, true);

                        if (itemRestore != null)
                        {
                            itemRestore.RecordItems(updateItems, itemCount);
                            itemRestore.Complete();
                        }
                    }
                }

                // Reboot is tested before shutdown, so a result with both flags gets a reboot
                // prompt; in Metro mode the window is hidden and App shows the power dialog after
                // the delay value below, otherwise a modal PowerCtrlDlg opens unless a window with
                // the power dialog's title already exists.
                if (updateReturn < Win32.ERROR && (updateReturn | Win32.ALUS_REBOOT_REQUIRED) == updateReturn)
                {
                    ShowMainWindow();
                    if (UpdateWrapper.IsMetroMode())
                    {
                        CloseButton_Click(null, null);
                        double powerDelay = 600000.0;
                        ((App)Application.Current).DelayShowPowerDlg(powerDelay, PowerCtrlMode.Reboot);
                       
                    }
                    else
                    {
                        // FindWindow by title prevents a second power dialog when one is already
                        // on screen.
                        IntPtr powerDlg = Win32Natives.FindWindow(null, "ALUPowerCtrlDlg");
                        if (powerDlg == IntPtr.Zero)
                        {
                            PowerCtrlDlg_middle p = new PowerCtrlDlg_middle(this, PowerCtrlMode.Reboot);
                            p.ShowDialog();
                        }
                    }
                }
                else if (updateReturn < Win32.ERROR && (updateReturn | Win32.ALUS_SHUTDOWN_REQUIRED) == updateReturn)
                {
                    ShowMainWindow();
                   
                    if (UpdateWrapper.IsMetroMode())
                    {
                        CloseButton_Click(null, null);
                        double powerDelay = 600000.0;
                        ((App)Application.Current).DelayShowPowerDlg(powerDelay, PowerCtrlMode.Shutdown);
                    }
                    else
                    {
                        IntPtr powerDlg = Win32Natives.FindWindow(null, "ALUPowerCtrlDlg");
                        if (powerDlg == IntPtr.Zero)
                        {
                            PowerCtrlDlg_middle p = new PowerCtrlDlg_middle(this, PowerCtrlMode.Shutdown);
                            p.ShowDialog();
                        }
                    }
                }
                else if (updateReturn == Win32.ALUS_REBOOT_DETECTED || updateReturn == 0x70001002 || updateReturn == 0x70001007)
                {
                    ShowMainWindow();
                    this.ShowErrorMessage(mui.GetString("ID_ERROR_TIP"));
                    object[] para = { true };
                    RefreshAfterUpdateDelegate r = new RefreshAfterUpdateDelegate(this.RefreshAfterUpdate);
                    this.Dispatcher.BeginInvoke(r, para);
                    this.DeleteTempRegValue();
                }
                else if (updateReturn == Win32.ALUS_ERROR_NO_CONNECTION) 
                {
                    ShowMainWindow();
                    this.ShowErrorMessage(mui.GetString("ID_Error_Fail_Connect_Internet"));
                    object[] para = { true };
                    RefreshAfterUpdateDelegate r = new RefreshAfterUpdateDelegate(this.RefreshAfterUpdate);
                    this.Dispatcher.BeginInvoke(r, para);
                    this.DeleteTempRegValue();
                }
                else if (updateReturn == Win32.ALUS_ERROR_OPEN_INTERNET)
                {
                    ShowMainWindow();
                    this.ShowErrorMessage(mui.GetString("ID_Error_Fail_Connect_Internet"));
                    object[] para = { true };
                    RefreshAfterUpdateDelegate r = new RefreshAfterUpdateDelegate(this.RefreshAfterUpdate);
                    this.Dispatcher.BeginInvoke(r, para);
                    this.DeleteTempRegValue();
                }
                else
                {
                    // Any other result reloads the list and records LastInstallTime in seconds
                    // since App.ORIGINAL_DATETIME, except when all cancel flag bits are set;
                    // CancelInstallButton_Click schedules the reload itself in that case.
                    if ((updateReturn | Win32.ALUS_CANCELING_OPERATION) != updateReturn)
                    {
                        object[] para = { true };
                        RefreshAfterUpdateDelegate r = new RefreshAfterUpdateDelegate(this.RefreshAfterUpdate);
                        this.Dispatcher.BeginInvoke(r, para);
                        TimeSpan diff = DateTime.Now - App.ORIGINAL_DATETIME;
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastInstallTime", (int)diff.TotalSeconds);
                    }

                    // Temporary progress values are cleared for every result in this branch, which
                    // also resets the App check timer.
                    this.DeleteTempRegValue();
                }
                // The window leaves the installing state whichever branch ran.
                this.isUpdating = false;
                
            }
           
            
            else if (msg == WM_KEEPUPDATETHREADOVER )
            {
                this.isValueExist = true;
                App a = (App)Application.Current;
                a.ShowAutoInstallMsg();
            }
            else if (msg == WM_SHOWALUWINDOW)
            {
                //show window
                if ((int)wParam == 1)
                {
                    // wParam 1 only brings the window back; 2 also opens the power dialog with the
                    // mode App saved in delayPowerMode.
                    ShowMainWindow();
                }
                //show power ctrl dialog
                else if ((int)wParam == 2)
                {
                    ShowMainWindow();
                    IntPtr powerDlg = Win32Natives.FindWindow(null, "ALUPowerCtrlDlg");
                    if (powerDlg == IntPtr.Zero)
                    {
                        PowerCtrlDlg_middle p = new PowerCtrlDlg_middle(this, ((App)Application.Current).delayPowerMode);
                        p.ShowDialog();
                    }
                }
                //close window
                else
                {
                    // Any other wParam hides the window through CloseButton_Click, which does not
                    // close it.
                    CloseButton_Click(null, null);
                }
            }
            else if (msg == WM_POWERBROADCAST)
            {
                // On suspend the window is hidden if it is visible and not minimized, and App's
                // timers are stopped; on resume they restart.
                if ((int)wParam == (this.PBT_APMSUSPEND))
                {
                    if (this.Visibility == Visibility.Visible && this.WindowState == WindowState.Normal)
                    {
                        CloseButton_Click(null, null);
                    }
                    ((App)Application.Current).StopTimers();
                }
                else if ((int)wParam == this.PBT_APMRESUMESUSPEND)
                {
                    ((App)Application.Current).RestartTimers();
                }
            }
            else if (msg == (0x5F4))
            {
                // Starts a check as if the check button were pressed, unless the engine is
                // installing; wParam 1 hides error dialogs, and the null sender keeps that
                // setting.
                if (UpdateWrapper.IsUpdating() == false)
                {
                    ((App)Application.Current).hideErrorMsg = ((IntPtr)wParam).ToInt32() == 1 ? true : false;
                    this.CheckUpdateButton_Click(null, null);

                }

            }
            else if (msg == (0x658))
            {
                // Starts App's automatic install with the UI hidden, unless the engine is already
                // installing; wParam again decides whether errors are hidden.
                if (UpdateWrapper.IsUpdating() == false)
                {
                    ((App)Application.Current).hideErrorMsg = ((IntPtr)wParam).ToInt32() == 1 ? true : false;
                    ((App)Application.Current).hideUI = true;
                    ((App)Application.Current).SecondTimeNotContinue = false;
                    ((App)Application.Current).CheckAutoInstall(true);
                }

            }
            else if (msg == WM_DISPLAYCHANGE)
            {
                // After a display change App picks the window size class for the new resolution
                // and switches the layout.
                WndSize newWinSize = ((App)Application.Current).IsLargeResolution();
                ((App)Application.Current).SwitchUILayout(newWinSize);
            }
            else if (msg == this.WM_APP_SHUTDOWN)
            {
                ((App)Application.Current).QuitProcess();
            }
           
            return IntPtr.Zero;
            
        }
        

        /// <summary>
        /// Puts the window into the installing state without a user click and starts
        /// KeepUpdateThreadStart to let the engine finish its interrupted install.
        /// </summary>
        private void DoKeepUpdate()
        {
            this.isValueExist = true;
            this.isUpdating = true;
            this.GoToMainPage();
            this.UpdateSettingCanvas.Visibility = Visibility.Hidden;
            this.UpdateListCanvas.Visibility = Visibility.Hidden;
            this.MainPageCanvas.Visibility = Visibility.Visible;
            this.NoUpdateCan.Visibility = Visibility.Hidden;
            this.CheckingCan.Visibility = Visibility.Hidden;
            this.WorkingCan.Visibility = Visibility.Visible;
            this.ProgressBarCanvas.Visibility = Visibility.Visible;

            this.SetCriticalNotice(true);
            this.UpdateSettingButton.IsEnabled = false;
            this.CheckLogsHyperlink.IsEnabled = false;
            this.CriticalLabel.IsEnabled = false;
            this.OptionLabel.IsEnabled = false;
            // The running mode saved before the install is read back once; GetRunningMode deletes
            // it and returns true when it is missing.
            isReleaseMode = this.GetRunningMode();
            this.SetLoadingState(true);
            
            // The counters saved during the interrupted install preset the progress text and bar;
            // int.MinValue marks a missing value.
            updateItemCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", int.MinValue);
            selectItemCount = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", int.MinValue);

            if (updateItemCount == int.MinValue || selectItemCount == int.MinValue)
            {
                isValueExist = false;
            }

            // Example: UpdateCount 2 and SelectCount 5 give 2 * 100 / 5 = 40%, and the bar width
            // 1073 * 40 / 100 = 429.
            int tempPercentage = updateItemCount * 100 / selectItemCount;

            this.LoadingBarImage.Width = progressBarLength*tempPercentage/100;

            updateThread = new Thread(new ThreadStart(KeepUpdateThreadStart));
            updateThread.Start();
        }

        /// <summary>
        /// Order matters: controls exist only after InitializeComponent, the strings need mui,
        /// ItemsSource needs the list binding and the list, and the settings must be read before
        /// GetUpdateList and RefreshMainPage, which use criticalUpdateValue.
        /// </summary>
        private void Init()
        {
            this.InitializeComponent();
            mui = ((App)Application.Current).MUI;
            updateStr = mui.GetString("ID_Status_Update");
            downloadStr = mui.GetString("ID_Status_Download");
            // The debug text block is shown only in non-release mode.
            if (isReleaseMode)
            {
                DebugTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                DebugTextBlock.Visibility = Visibility.Visible;
            }
            this.SetListDataBinding();
            this.CreateItemLists();
            this.SetMultiLanguage();
            this.CheckRegistryValues();
            this.GetUpdateList();
            this.RefreshMainPage();
            this.GoToMainPage();
            // The handlers are added with handledEventsToo true, so they run even when a child
            // control has already marked the event handled.
            ItemListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(TitleListView_DragDelta), true);
            ItemListView.AddHandler(ListView.SelectionChangedEvent, new SelectionChangedEventHandler(ItemListView_SelectionChanged), true);
            ItemListView.AddHandler(KeyDownEvent, new KeyEventHandler(ItemListView_KeyDown), true);

        }

        /// <summary>
        /// Loads every schedule setting from the registry into the fields and combo boxes; a
        /// missing key gets all defaults written first, and a missing value (read as int.MinValue)
        /// is replaced by its default.
        /// </summary>
        public void CheckRegistryValues()
        {
            if (Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update") == null)
            {
                Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Critical_Update", 0);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Recommended_Update", 0);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Frequency", (int)Frequency.Every2Weeks);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Day", (int)Day.EveryDay);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "Time", (int)Time.Twelve);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\Software\\BRIVERIA\\BRIVERIA Live Update", "RetryCount", 0);
            }

            retryCount = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "RetryCount"
                                                , int.MinValue);
            

            // A missing RetryCount is written back as 0.
            if (retryCount == int.MinValue)
            {
                retryCount = 0;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "RetryCount"
                                                , 0);
            }

            criticalUpdateValue = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Critical_Update"
                                                , int.MinValue);

            
            // The critical and recommended settings store the combo box position itself, so a
            // stored 1 selects the second entry; a missing value keeps the XAML default selection.
            if (criticalUpdateValue == int.MinValue)
            {
                criticalUpdateValue = 0;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Critical_Update"
                                                , 0);
            }
            else
            {
                CriticalUpdateComboBox.SelectedIndex = criticalUpdateValue;
            }

            recommendedUpdateValue = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Recommended_Update"
                                                , int.MinValue);


            if (recommendedUpdateValue == int.MinValue)
            {
                recommendedUpdateValue = 0;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Recommended_Update"
                                                , 0);
            }
            else
            {
                RecommendedUpdateComboBox.SelectedIndex = recommendedUpdateValue;
            }

            int frequencyValue = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Frequency"
                                                , int.MinValue);

            // Frequency must be 0 or at least 86400; any other value, such as 3600, is reset to
            // Every2Weeks and written back, without changing the combo box.
            if (frequencyValue == int.MinValue || (frequencyValue < 86400 && frequencyValue != 0))
            {
                frequency = Frequency.Every2Weeks;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Frequency"
                                                , (int)frequency);
            }
            else
            {
                frequency = (Frequency)frequencyValue;
                // Each known frequency maps to a combo position 0 to 6; an unknown value selects
                // position 3 but the field keeps the raw value.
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
                    default:
                        CheckUpdateComboBox.SelectedIndex = 3;
                        break;
                }
            }

            // LastCheckTime is only read here; int.MinValue means no check has been recorded,
            // which RefreshMainPage shows as none.
            lastCheckTimeValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", int.MinValue);


            int dayValue = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Day"
                                                , int.MinValue);
            if (dayValue == int.MinValue)
            {
                day = Day.EveryDay;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Day"
                                                , (int)day);
            }
            else
            {
                // Days map to positions 0 (every day) to 7 (Saturday); unknown values select
                // position 0 while the field keeps the raw value.
                day = (Day)dayValue;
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
                    default:
                        InstallDateComboBox.SelectedIndex = 0;
                        break;
                }
            }

            int timeValue = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Time"
                                                , int.MinValue);
            if (timeValue == int.MinValue)
            {
                time = Time.Twelve;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "Time"
                                                , (int)time);
            }
            else
            {
                // The time combo position equals the enum's hour, 0 to 23; unknown values select
                // position 12.
                time = (Time)timeValue;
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
                    default:
                        InstallTimeComboBox.SelectedIndex = 12;
                        break;
                }
            }
        }

        /// <summary>
        /// Re-reads RetryCount when the key exists and resets it to 0 when it is missing or outside
        /// 0 to 3, e.g. 5 or -1.
        /// </summary>
        public void CheckRetryCount()
        {
            if (Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update") != null)
            {
                retryCount = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "RetryCount"
                                                , int.MinValue);


                if (retryCount == int.MinValue || retryCount > 3 || retryCount < 0)
                {
                    retryCount = 0;
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                    , "RetryCount"
                                                    , 0);
                }
            }
        }

        /// <summary>
        /// Restores the item list saved by an earlier run; nothing is loaded when TotalItemCount is
        /// missing or not positive.
        /// </summary>
        private void GetUpdateList()
        {
            itemCount = (int)Registry.GetValue(
                                                @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                                , "TotalItemCount"
                                                , int.MinValue);

            if (itemCount == int.MinValue || itemCount <= 0)
            {
                return;
            }
            else
            {
                ItemRestore itemRestore;

                // The second ItemRestore argument follows whether the engine is still installing,
                // matching the argument used when the list was saved after an install.
                if (UpdateWrapper.IsUpdating())
                {
                    itemRestore = new ItemRestore(System.IO.FileMode.OpenOrCreate, true);
                }
                else
                {
                    itemRestore = new ItemRestore(System.IO.FileMode.OpenOrCreate, false);
                }


                if (itemRestore != null)
                {
                    // When the file holds a different count, itemCount takes the file's count and
                    // the method returns without restoring any items.
                    if (itemCount != itemRestore.GetItemCount()) // ensure the size of itemsCount is equal to the itemsCount read from file
                    {
                        itemCount = itemRestore.GetItemCount();
                        itemRestore.Complete();
                        return;
                    }

                    itemRestore.RestoreItems(ref updateItems, itemCount);


                    if (updateItems != null)
                    {
                        int rebootState = (int)Registry.GetValue(
                                  @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update"
                                  , "RebootOrShutdown"
                                  , int.MinValue);
                        // RebootOrShutdown 0 is written after an install; the restored items are
                        // then checked against the engine, and when validation fails or no install
                        // is running, itemCount is recomputed from the returned size and the
                        // reduced list saved again.
                        if (rebootState == 0)
                        {
                            int itemSize = Marshal.SizeOf(typeof(SwItem));
                            int bufferSize = itemSize * itemCount;
                            uint retRestore = UpdateWrapper.ValidateUpgradableItems(updateItems, ref bufferSize);
                            if (retRestore != Win32.SUCCESS || !UpdateWrapper.IsUpdating())
                            {
                                // Rounds the byte size up to whole items: with items of 100 bytes,
                                // a size of 250 gives 3.
                                if ((bufferSize % itemSize) == 0)
                                {
                                    itemCount = bufferSize / itemSize;
                                }
                                else
                                {
                                    itemCount = (bufferSize / itemSize) + 1;
                                }
                                itemRestore.RecordItems(updateItems, itemCount);
                                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", itemCount);
                            }
                            // The marker is deleted so the validation runs only once per install.
                            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
                            if (subKey != null)
                            {
                                subKey.DeleteValue("RebootOrShutdown");
                            }
                        }

                        //load previous items' info
                        loadPreviousItemsThread = new Thread(new ThreadStart(this.LoadPreviousItems));
                        loadPreviousItemsThread.Start();
                    }

                    itemRestore.Complete();
                }
            }
        }

        /// <summary>
        /// Runs on its own thread: it refreshes the restored rows on the UI thread with a blocking
        /// Invoke, then posts WM_LOADPREVIOUSITEMSTHREADOVER so WndProc can resume an install.
        /// </summary>
        private void LoadPreviousItems()
        {
            RefreshAfterLoadDelegate r = new RefreshAfterLoadDelegate(this.RefreshAfterLoadItems);
            this.Dispatcher.Invoke(r, null);
            // The message is only seen once the Loaded handler has hooked WndProc and set hwnd,
            // which can come after the restore at startup, so this waits for it.
            while (hwnd == IntPtr.Zero)
            {
                // Polls every 100 ms until hwnd is set.
                Thread.Sleep(100);
            }
            Message m = Message.Create(hwnd, WM_LOADPREVIOUSITEMSTHREADOVER, new IntPtr(0), new IntPtr(0));
            Win32Natives.PostMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
        }

        /// <summary>
        /// Fills every caption from mui; the combo box entries are assigned by position, so their
        /// order must stay in step with the mappings in CheckRegistryValues and SaveButton_Click.
        /// </summary>
        private void SetMultiLanguage()
        {
            SettingToolTipTextBlock.Text = mui.GetString("ID_Setting");
            MinimizeToolTipTextBlock.Text = mui.GetString("ID_Minimize");
            CloseToolTipTextBlock.Text = mui.GetString("ID_Close");
            CriticalNotice.Text = mui.GetString("ID_Critical_Notice");

            CheckUpdateButton.Content = mui.GetString("ID_Btn_Check_Update");
            CheckingLabel.Content = mui.GetString("ID_Checking_Update");
            CancelCheckButton.Content = mui.GetString("ID_Btn_Cancel");

            CheckUpdateAtOnceButton.Content = mui.GetString("ID_Btn_Check_Update");
            InstallUpdateButton.Content = mui.GetString("ID_Btn_Install");
            CancelInstallButton.Content = mui.GetString("ID_Btn_Cancel");

            CheckLogsHyperlink.Inlines.Clear();
            CheckLogsHyperlink.Inlines.Add(mui.GetString("ID_Check_Logs"));
            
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

            int i;
            // Hour labels: positions below 12 get the AM string, the rest PM; hour 0 shows as 12
            // and 1 to 9 get a leading zero, so 0 is "AM 12:00", 9 is "AM 09:00", 13 is "PM 01:00"
            // and 23 is "PM 11:00".
            for (i = 0; i < InstallTimeComboBox.Items.Count; ++i)
            {
                string first = (i < 12 ? mui.GetString("ID_AM") : mui.GetString("ID_PM"));
                string second;
                if ((i % 12) == 0)
                {
                    second = "12";
                }
                else if ((i % 12) == 10 || (i % 12) == 11)
                {
                    int temp = (i % 12);
                    second = temp.ToString();
                }
                else
                {
                
                    second = "0" + (i % 12).ToString();
                }

                InstallTimeComboBox.Items[i] = first + " " +  second + ":00";
            }

            SaveButton.Content = mui.GetString("ID_Btn_Save");
            CancelButton.Content = mui.GetString("ID_Btn_Cancel");

            itemGridView.Columns[1].Header = mui.GetString("ID_UpdateList_Severity");
            itemGridView.Columns[2].Header = mui.GetString("ID_UpdateList_Item");
            itemGridView.Columns[3].Header = mui.GetString("ID_UpdateList_Size");


            OKButton.Content = mui.GetString("ID_Btn_Install");

            CancelSelectButton.Content = mui.GetString("ID_Btn_Cancel");

            NoRegisterText.Text = mui.GetString("ID_UNREG_INTRODUCE");
            // Measuring with infinite space gives the button's natural width for the localized
            // caption, so its right edge can be placed 113.6 from the window's right edge.
            CheckUpdateButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double checkUpdateButtonLength = CheckUpdateButton.DesiredSize.Width;


            Canvas.SetLeft(
                CheckUpdateButton,
                this.Width - 113.6 - checkUpdateButtonLength);
            CheckUpdateAtOnceButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // The second check button sits left of InstallUpdateButton with a 29.6 gap, using the
            // same right margin.
            double checkAtOnceButtonLength = CheckUpdateAtOnceButton.DesiredSize.Width;
            Canvas.SetLeft(
                    CheckUpdateAtOnceButton,
                    this.Width - 113.6 - InstallUpdateButton.Width - 29.6 - checkAtOnceButtonLength);
        }


        /// <summary>
        /// Starts a fresh load thread; RefreshAfterUpdate calls this only when no load thread is
        /// alive.
        /// </summary>
        private void LoadUpdateItems()
        {
            loadItemsThread = new Thread(new ThreadStart(this.LoadItemsThreadStart));
            loadItemsThread.Start();
        }

        private void UpdateItems()
        {
            updateThread = new Thread(new ThreadStart(this.UpdateThreadStart));
            updateThread.Start();
        }

        /// <summary>
        /// Worker for loading: when there is no connection it reports ALUS_ERROR_OPEN_INTERNET
        /// without asking the engine; otherwise it asks once with a null buffer to learn the byte
        /// size, allocates that many items rounded up, and asks again to fill them.
        /// </summary>
        private void LoadItemsThreadStart()
        {
            uint temp = (int)Win32.SUCCESS;
            int connectStatus = 0;
            if (!Win32Natives.InternetGetConnectedState(ref connectStatus, 0))
            {
                temp = (int)Win32.ALUS_ERROR_OPEN_INTERNET;
            }   
            else
            {
                int size = 0;
                temp = UpdateWrapper.GetUpgradableItems(isReleaseMode, null, ref size);
                int itemSize = Marshal.SizeOf(typeof(SwItem));
                
                if ((size % itemSize) == 0)
                {
                    itemCount = size / itemSize;
                }
                else
                {
                    itemCount = (size / itemSize) + 1;
                }

                // With no items, updateItems is not reallocated and the first call's result is
                // what gets posted.
                if (itemCount > 0)
                {
                    updateItems = new SwItem[itemCount];
                    temp = UpdateWrapper.GetUpgradableItems(isReleaseMode, updateItems, ref size);
                }
            }
            // The result code rides in wParam to WndProc, which rebuilds the rows on the UI
            // thread.
            Message m = Message.Create(hwnd, WM_LOADITEMSTHREADOVER, new IntPtr(temp), new IntPtr(0));
            Win32Natives.PostMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
        }

        /// <summary>
        /// UI-thread refresh after the saved list is restored at startup; unlike the load message
        /// handler it always lets App check for an automatic install.
        /// </summary>
        private void RefreshAfterLoadItems()
        {
            this.RefreshItemLists();
            this.EnableCheckBox();
            this.SetInstallButtonState();
            this.RefreshMainPage();
            ((App)Application.Current).CheckAutoInstall(false);
        }

        /// <summary>
        /// Starts a new load and resets the page and selection; it does nothing while a load thread
        /// is alive, or while the update thread is alive unless forceRefresh is true.
        /// </summary>
        public void RefreshAfterUpdate(bool forceRefresh)
        {
            if (updateThread != null && !forceRefresh && updateThread.IsAlive)
            {
                return;
            }
            
            if (loadItemsThread != null && loadItemsThread.IsAlive)
            {
                return;
            }

            this.LoadUpdateItems();
            
            this.SetLoadingState(false);

            // The finished text is shown when the last install completed; otherwise the status
            // line is cleared.
            if (this.isUpdateFinish)
            {
                StatusText.Text = mui.GetString("ID_Update_Finish_Detect");
            }
            else
            {
                StatusText.Text = "";
            }

            // The saved selection and both counters are reset because the reload replaces the
            // rows.
            selectItemIndexList.Clear();
            TitleCheckBox.IsChecked = false;
            this.updateItemCount = 0;
            this.selectItemCount = 0;
        }

        /// <summary>
        /// Automatic install: checks or unchecks the critical and recommended rows as asked, then
        /// runs the install click with a null sender, which keeps App's hideErrorMsg; the window is
        /// shown unless App.hideUI is set.
        /// </summary>
        public void InstallItems(bool criticalInstall, bool recommendedInstall)
        {
            if (!((App)Application.Current).hideUI)
                this.ShowMainWindow();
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

            this.InstallUpdateButton_Click(null, null);
        }


        /// <summary>
        /// The first column's cell is a centred ContentControl bound to each row's FirstColumn, so
        /// the grid shows the checkbox object held by each UpdateItem.
        /// </summary>
        private void SetListDataBinding()
        {
            DataTemplate template = new DataTemplate(typeof(CheckBox));
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ContentControl));
            factory.SetValue(ContentControl.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            factory.SetBinding(ContentControl.ContentProperty, new Binding("FirstColumn"));

            template.VisualTree = factory;
            this.itemFirstColumn.CellTemplate = template;
            this.ItemListView.View = this.itemGridView;
           
        }

        /// <summary>
        /// Creates the row list and binds it once; RefreshItemLists detaches and reattaches the
        /// same instance.
        /// </summary>
        private void CreateItemLists()
        {
            itemList = new UpdateItemList(this, ListType.ItemList);
            ItemListView.ItemsSource = itemList;
            
        }

        /// <summary>
        /// Rebuilds the rows from the first itemCount entries of updateItems: entries with an empty
        /// name are skipped, so itemNumber counts rows while i keeps the array position; severity 1
        /// shows as critical, 0 as recommended and anything else blank.
        /// </summary>
        private void RefreshItemLists()
        {
            // The ItemsSource is detached while the list is cleared and refilled, then set again
            // after the loop.
            ItemListView.ItemsSource = null;
            this.itemList.ClearList();
            selfUpdateExist = false;
            int itemNumber = 0;
            for (int i = 0; i < this.itemCount; i++)
            {
                if (this.updateItems[i].name != "")
                {
                    string tempSeverity = string.Empty;
                    if (this.updateItems[i].severity == 1)
                    {
                        tempSeverity = mui.GetString("ID_Severity_Column_Critical");
                    }
                    else if (this.updateItems[i].severity == 0)
                    {
                        tempSeverity = mui.GetString("ID_Severity_Column_Recommended");
                    }

                    // The self-update item is the one whose title equals the client's fixed
                    // product title and whose name carries none of the three test markers; it
                    // still gets a row like any other item.
                    if (updateItems[i].title == "BRIVERIA Live Update"
                        && !updateItems[i].name.ToLower().Contains(@"test item")
                        && !updateItems[i].name.Contains("测试")
                        && !updateItems[i].name.Contains("測試"))
                    {
                        this.selfUpdateString = updateItems[i].name;
                        this.selfUpdateExist = true;

                    }
                        this.itemList.AddItem(
                            i,
                            itemNumber,
                            tempSeverity,
                            this.updateItems[i].name,
                            this.updateItems[i].version,
                            this.updateItems[i].size,
                            this.updateItems[i].description,
                            this.updateItems[i].releaseTime);
                        itemNumber += 1;
                    
                    
                }
            }

            // After rebinding, the critical rows are preselected and that selection is saved as
            // the committed one.
            this.ItemListView.ItemsSource = itemList;
            this.itemList.SelectCriticalItems();
            this.SaveSelectedItems();
        }

        /// <summary>
        /// Measures three strings with FormattedText, the first at 42 and the others at 36 units in
        /// a fixed culture and typeface, and returns the widest; all-empty strings give 0.
        /// </summary>
        private double GetUpdateInfoMaxLength(string updateInfo,string updateList,string selectedInfo)
        {
            double[] length = new double[3];
            FormattedText updateInfoText = new FormattedText(
                                    updateInfo,
                                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                    FlowDirection.LeftToRight,
                                    new Typeface("Segoe UI"),
                                    42.00,
                                    Brushes.White);
            length[0] = updateInfoText.Width;

            FormattedText updateListText = new FormattedText(
                                    updateList,
                                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                    FlowDirection.LeftToRight,
                                    new Typeface("Segoe UI"),
                                    36.00,
                                    Brushes.White);
            length[1] = updateListText.Width;

            FormattedText selectedInfoText = new FormattedText(
                                    selectedInfo,
                                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                    FlowDirection.LeftToRight,
                                    new Typeface("Segoe UI"),
                                    36.00,
                                    Brushes.White);
            length[2] = selectedInfoText.Width;

            double maxLength = 0;
            foreach(double item in length)
            {
                double realItem = (double)item;
                if (realItem > maxLength)
                {
                    maxLength = realItem;
                }
            }

            return maxLength;

        }

        /// <summary>
        /// Shows the main page with the no-updates panel or the working panel with counts,
        /// selection summary and the last check and install times; the install buttons are enabled
        /// when any critical or recommended row is selected.
        /// </summary>
        public void RefreshMainPage()
        {
            this.UpdateListCanvas.Visibility = Visibility.Hidden;
            this.UpdateSettingCanvas.Visibility = Visibility.Hidden;
            MainPageCanvas.Visibility = Visibility.Visible;
            CheckingCan.Visibility = Visibility.Hidden;

            //num of system tools
            int systemCount = itemList.GetCriticalCount();

            //num of option tools
            int optionCount = itemList.GetRecommendedCount();

            if (systemCount + optionCount == 0)
            {
                NoUpdateCan.Visibility = Visibility.Visible;
                WorkingCan.Visibility = Visibility.Hidden;
                NoUpdateLabel.Content = mui.GetString("ID_No_Updates");
            }
            else
            {
                NoUpdateCan.Visibility = Visibility.Hidden;
                this.WorkingCan.Visibility = Visibility.Visible;
                this.CheckUpdateAtOnceButton.Visibility = Visibility.Visible;
                this.InstallUpdateButton.Visibility = Visibility.Visible;
                this.ProgressBarCanvas.Visibility = Visibility.Hidden;
                
                

                int criticalSelectCount = itemList.GetCriticalSelectCount(); //num of system tool selected
                int recommendedSelectCount = itemList.GetRecommendedSelectCount(); //num of Recommended tool selected
                int totalSelectSize = itemList.GetSelectSize(); //the total size of item selected

                if (criticalSelectCount + recommendedSelectCount == 0)
                {
                    InstallUpdateButton.IsEnabled = false;
                    OKButton.IsEnabled = false;
                }
                else
                {
                    InstallUpdateButton.IsEnabled = true;
                    OKButton.IsEnabled = true;
                }

                
                CriticalNumber.Content = systemCount.ToString();
                CriticalLabel.Inlines.Clear();
                CriticalLabel.Inlines.Add(mui.GetString("ID_Critical_Update"));
                OptionNumber.Content = optionCount.ToString();
                OptionLabel.Inlines.Clear();
                OptionLabel.Inlines.Add(mui.GetString("ID_Recommended_Update"));


                // The localized status format takes the selected critical count, the selected
                // recommended count and the formatted total size, in that order.
                string title = string.Format(
                    mui.GetString("ID_Status_Select"),
                    criticalSelectCount,
                    recommendedSelectCount,
                    this.SizeFormat(totalSelectSize));
                UpdateInfoHyperlink.Content = title;

            }
            this.SetCriticalNotice(true);
            //Check update time
            int lastCheckTime = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", int.MinValue);

            // int.MinValue means no check recorded; otherwise the stored seconds are added to
            // App.ORIGINAL_DATETIME, so 86400 shows the day after the origin, and "/" in the
            // format is the culture's date separator.
            if (lastCheckTime == int.MinValue)
            {
                RecentCheckUpdateTextBlock.Text = mui.GetString("ID_CheckUpdate_Time") + ": " + mui.GetString("ID_None");
            }

            else
            {
                DateTime dtime = App.ORIGINAL_DATETIME + new TimeSpan(0, 0, lastCheckTime);
                RecentCheckUpdateTextBlock.Text = mui.GetString("ID_CheckUpdate_Time") + ": " + dtime.ToString("yyyy/MM/dd HH:mm");
            }

            //Last install time and AutoInstall
            int autoInstallTime = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastInstallTime", int.MinValue);

            if (autoInstallTime == int.MinValue)
            {
                LastInstallTimeTextBlock.Text = mui.GetString("ID_AutoInstall_Time") + ": " + mui.GetString("ID_None");
            }

            else
            {
                DateTime dtime = App.ORIGINAL_DATETIME + new TimeSpan(0, 0, autoInstallTime);
                LastInstallTimeTextBlock.Text = mui.GetString("ID_AutoInstall_Time") + ": " + dtime.ToString("yyyy/MM/dd HH:mm");
            }
           
            this.RefreshCountInfo();
            
            // While an error dialog has the window disabled, re-enabling the links is left to
            // RecoveryFromErrorMessage through needEnableLink.
            if (!this.IsEnabled)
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
            this.StatusText.Text = "";
        }

        /// <summary>
        /// Under 1024 gives bytes, under 1024 * 1024 kilobytes and above that megabytes, both with
        /// two decimals in the current culture: 1536 gives "1.50kb" and 2621440 gives "2.50mb".
        /// </summary>
        private string SizeFormat(int totalSize)
        {
            string sizeString = string.Empty;
            if (totalSize < 1024)
            {
                sizeString = string.Format("{0} bytes", totalSize);
            }
            else if (totalSize < (1024 * 1024)) // 1M
            {
                sizeString = string.Format("{0:F2}kb", totalSize / 1024.00);
            }
            else
            {
                sizeString = string.Format("{0:F2}mb", totalSize / 1024.00 / 1024.00);
            }

            return sizeString;
        }

        /// <summary>
        /// val1 of -1 formats with no arguments and val2 of -1 with one; a format string asking for
        /// more arguments than given throws FormatException, e.g. "{0} of {1}" with one value, and
        /// the label is then left empty.
        /// </summary>
        private void SafeFormat(ref Label label, string stringID, int val1, int val2)
        {
            int langId = Win32Natives.GetUserDefaultUILanguage();
            string realLangId = string.Format("{0:X}", langId);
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
        /// A finished install keeps its status message only until the user selects something new;
        /// then isUpdateFinish is cleared.
        /// </summary>
        public void RefreshCountInfo()
        {
            int selectCount = itemList.GetSelectCount();

            if (this.isUpdateFinish && selectCount != 0)
            {
                this.isUpdateFinish = false;
            }

            if (this.isUpdateFinish)
            {
                this.StatusText.Text = mui.GetString("ID_Update_Finish");
            }
        }

      
        /// <summary>
        /// Selecting an item first has the list select the rows it depends on, then records the
        /// item itself if its position is inside updateItems, and updates the install buttons.
        /// </summary>
        public void AddSelectItem(int itemIndex)
        {
            int relativeDependenceCount = this.GetDependenceCount(itemIndex);
            int[] dependenceArray = null;
            if (relativeDependenceCount > 0)
            {
                dependenceArray = new int[relativeDependenceCount];
                GetDependenceArray(itemIndex, relativeDependenceCount, ref dependenceArray);
                this.itemList.SelectDependencyItems(dependenceArray, relativeDependenceCount);
            }

            if (itemIndex > -1 && itemIndex < itemCount)
            {
                this.selectItemIndexList.Add(itemIndex);
            }

            SetInstallButtonState();
        }

        /// <summary>
        /// Counts the first itemCount entries of updateItems, the ones GetDependenceArray scans,
        /// whose index field appears in the item's dependence list. For type 1 items, every item
        /// whose name contains the fixed substring is added as well.
        /// </summary>
        public int GetDependenceCount(int itemIndex)
        {
            int dependenceCount = 0;
            SwItem currentItem = updateItems[itemIndex];

            // Example: the item depends on ids 4 and 9, and among the first itemCount entries one
            // has index 4 and none has 9, so the count is 1.
            foreach (int itemIdx in currentItem.dependence)
            {
                foreach (SwItem item in updateItems.Take(itemCount))
                {
                    if (item.index == itemIdx)
                    {
                        dependenceCount++;
                    }
                }
            }

            if (currentItem.type == 1)
            {
                foreach (SwItem item in updateItems.Take(itemCount))
                {
                    if (item.name.Contains("WinFlash"))
                    {
                        dependenceCount++;
                    }
                }
            }
            return dependenceCount;
        }

        /// <summary>
        /// Fills the array in the same order GetDependenceCount counts, storing array positions in
        /// updateItems rather than index values; arrayIndex &lt; arraySize stops writing once the
        /// array is full.
        /// </summary>
        public void GetDependenceArray(int itemIndex, int arraySize, ref int[] dependenceArray)
        {
            int arrayIndex = 0;
            SwItem currentItem = updateItems[itemIndex];

            foreach (int swItemIdx in currentItem.dependence)
            {
                for (int tmpIdx = 0; tmpIdx < itemCount; tmpIdx++)
                {
                    // Example: dependence id 4 found at position 2 writes 2 into the next free
                    // slot.
                    if (swItemIdx == updateItems[tmpIdx].index && arrayIndex < arraySize)
                    {
                        dependenceArray[arrayIndex] = tmpIdx;
                        arrayIndex++;
                    }
                }
            }

            if (currentItem.type == 1)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    if (updateItems[i].name.Contains("WinFlash") && arrayIndex < arraySize)
                    {
                        dependenceArray[arrayIndex] = i;
                        arrayIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Out-of-range positions are ignored; otherwise one occurrence is removed and the install
        /// buttons updated.
        /// </summary>
        public void RemoveSelectItem(int itemIndex)
        {
            if (itemIndex > -1 && itemIndex < itemCount)
            {
                this.selectItemIndexList.Remove(itemIndex);
                SetInstallButtonState();
            }
        }

        /// <summary>
        /// Both install buttons follow whether the committed selection is empty.
        /// </summary>
        private void SetInstallButtonState()
        {
            if (this.selectItemIndexList.Count > 0)
            {
                OKButton.IsEnabled = true;
                InstallUpdateButton.IsEnabled = true;
            }
            else if (this.selectItemIndexList.Count == 0)
            {
                OKButton.IsEnabled = false;
                InstallUpdateButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies the selected entries of updateItems into selectItems in selection order; when
        /// selectCount is 0 or differs from the list's size, the array is left untouched.
        /// </summary>
        private void GetSelectItems(ref SwItem[] selectItems, int selectCount)
        {
            if (selectCount == 0 || selectCount != this.selectItemIndexList.Count)
            {
                return;
            }

            int itemIndex = 0;
            for (int i = 0; i < this.selectItemIndexList.Count; i++)
            {
                int realIdx = this.selectItemIndexList[i];
                if (itemIndex < selectCount)
                {
                    selectItems[itemIndex] = updateItems[realIdx];
                    itemIndex++;
                } 
            }
        }

        /// <summary>
        /// Only hides the window, so workers and App timers keep running; the finished flag is
        /// cleared so reopening shows no finished text.
        /// </summary>
        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.isUpdateFinish = false;

            CheckUpdateAtOnceButton.IsEnabled = true;
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            CheckUpdateAtOnceButton.IsEnabled = true;
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Any load in progress is aborted before the settings page opens.
        /// </summary>
        private void UpdateSettingButton_Click(object sender, RoutedEventArgs e)
        {
            if (loadItemsThread != null)
            {
                loadItemsThread.Abort();
            }
            this.GoToUpdateSettingPage();
            CheckUpdateAtOnceButton.IsEnabled = true;
        }

        /// <summary>
        /// DragMove is only called while the left button is down, since WPF rejects it otherwise.
        /// </summary>
        private void MainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        #region Update

        /// <summary>
        /// Worker for a user-started install: it resets the progress counters, copies the selected
        /// items, runs the engine with both callbacks, then records the outcome and posts
        /// WM_UPDATETHREADOVER through ActionAfterUpdate.
        /// </summary>
        private void UpdateThreadStart()
        {
            // With nothing selected the thread ends without calling the engine or posting a
            // message.
            if (selectItemCount <= 0)
            {
                return;
            }

            this.downloadItemCount = 1;
            updateItemCount = 0;
            this.previousName = "";

            needReboot = false;
            hasInstalledTools = false;
            SwItem[] selectItems = new SwItem[selectItemCount];
            this.GetSelectItems(ref selectItems, selectItemCount);

            // The engine receives the buffer size in bytes: the item count times the marshaled
            // size of one SwItem.
            int bufferSize = selectItemCount * Marshal.SizeOf(selectItems[0]);
            uint ret = 0;
            
            // Mode argument 3 is used for a special update or in non-release mode, 0 otherwise.
            if (this.isSpecialUpdate || !isReleaseMode)
            {
                ret = UpdateWrapper.Update(3, isReleaseMode, selectItems, bufferSize, new DownloadProc(DownloadCallback), new UpdateProc(UpdateCallback));
            }
            else
            {
                ret = UpdateWrapper.Update(0, isReleaseMode, selectItems, bufferSize, new DownloadProc(DownloadCallback), new UpdateProc(UpdateCallback));
            }
            if (this.isSpecialUpdate)
            {
                this.CheckSpecialUpdate(ret);
            }

            // The finished flag is set before the message is posted, so RefreshAfterUpdate sees it
            // when WndProc schedules the reload.
            this.isUpdateFinish = true;
            this.ActionAfterUpdate(ret,false);
        }

        /// <summary>
        /// Worker that lets the engine finish an interrupted install with only the install
        /// callback, runs the special-update bookkeeping unconditionally, and reports through the
        /// same message path flagged as a resumed install.
        /// </summary>
        private void KeepUpdateThreadStart()
        {
            uint ret = UpdateWrapper.KeepUpdate(new UpdateProc(UpdateCallback));
            this.CheckSpecialUpdate(ret);
            this.isUpdateFinish = true;
            this.ActionAfterUpdate(ret, true);
        }

        /// <summary>
        /// Called by the engine during download; BeginInvoke queues the UI update without blocking
        /// the engine's thread.
        /// </summary>
        private void DownloadCallback(string name, int percentage)
        {
            object[] para = { false, name, percentage };
            RefreshProgressBarDelegate r = new RefreshProgressBarDelegate(this.ProgressBarCallBack);
            this.Dispatcher.BeginInvoke(r, para);
        }

        /// <summary>
        /// Counts distinct item names against CurrentUpdate in the registry, so the count survives
        /// a restart: with CurrentUpdate "A", the calls A, A, B add one only at B.
        /// </summary>
        private void UpdateCallback(string name, int percentage)
        {
            string itemname = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "CurrentUpdate", "");

            if (name != itemname)
            {
                this.updateItemCount += 1;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "CurrentUpdate", name);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", updateItemCount);
            }
            else if (updateItemCount == 0)
            {
                updateItemCount = 1;
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", updateItemCount);
            }

            object[] para = { true, name, percentage };
            RefreshProgressBarDelegate r = new RefreshProgressBarDelegate(this.ProgressBarCallBack);
            this.Dispatcher.BeginInvoke(r, para);
        }

        /// <summary>
        /// UI-thread handler for both progress callbacks: it writes the status text and bar width
        /// unless a cancel is pending, and always updates the percent label except on the early
        /// return below.
        /// </summary>
        private void ProgressBarCallBack(
            bool isUpdate,
            string name,
            int percentage)
        {
            if (!isUpdateCancel)
            {
                if (isUpdate)
                {
                    // "(n/m)" is shown only when the saved counters existed; otherwise just the
                    // item name.
                    if (isValueExist)
                        this.StatusText.Text = name + " " + string.Format("({0}/{1})", updateItemCount, selectItemCount);
                    else
                        this.StatusText.Text = name;
                }
                else
                {
                    // The download count rises each time the reported name changes; the first name
                    // keeps it at 1.
                    if (this.previousName == "")
                    {
                        this.previousName = name;
                    }
                    else if (name != this.previousName)
                    {
                        this.previousName = name;
                        this.downloadItemCount += 1;
                    }
                    
                    this.StatusText.Text = name + " " + string.Format("({0}/{1})", this.downloadItemCount, this.selectItemCount);
                    // Cancelling is disabled while the current download reports 100%.
                    this.CancelInstallButton.IsEnabled = (percentage == 100) ? false : true;
                }

                // Without saved counters the install bar is fixed at 1051 (1073 - 22) and the
                // percent label keeps its old text.
                if (!isValueExist)
                {
                    if (isUpdate)
                    {
                        this.LoadingBarImage.Width = progressBarLength - 22;
                        return;
                    }
                }

                // In-range percentages scale the bar, e.g. 25% gives 1073 * 25 / 100 = 268; any
                // other value fills it.
                if (percentage >= 0 && percentage <= 100)
                {
                    this.LoadingBarImage.Width = progressBarLength * percentage / 100;
                }
                else
                {
                    this.LoadingBarImage.Width = progressBarLength;
                }
            }


            this.UpdatePercentLabel.Content = ((isUpdate ? updateStr : downloadStr)
                    + " " + percentage.ToString() + "%");
        }

        

        /// <summary>
        /// Bookkeeping for special updates from the result flags: when a reboot or shutdown is
        /// still due it records SpecialUpdate, otherwise it resets RetryCount, may clear
        /// isSpecialUpdate and deletes SpecialUpdate; the no-special-need flag is tested first.
        /// </summary>
        private void CheckSpecialUpdate(uint ret)
        {
            if ((ret | Win32.ALUS_NO_SPECIAL_NEED) == ret)
            {
                int valSpecialUpdate = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", int.MinValue);
                // A pending reboot or shutdown only records SpecialUpdate 0 if the value is
                // absent.
                if ((ret | Win32.ALUS_REBOOT_REQUIRED) == ret || (ret | Win32.ALUS_SHUTDOWN_REQUIRED) == ret)
                {
                    if (valSpecialUpdate == int.MinValue)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", 0);
                    }
                }
                else 
                {
                    // Done with no special need: isSpecialUpdate is cleared when SpecialUpdate was
                    // absent or 0, or when RetryCount was 1.
                    if (valSpecialUpdate == int.MinValue || valSpecialUpdate == 0)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
                        this.isSpecialUpdate = false;
                    }

                    else
                    {
                        int val = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", int.MinValue);
                        if (val == 1)
                        {
                            this.isSpecialUpdate = false;
                        }
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
                    }
                    this.DeleteSpecialUpdateValue();
                }
            }
            else if ((ret | Win32.ALUS_NEED_SPECIAL_REBOOT) == ret)
            {
                int valSpecialUpdate = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", int.MinValue);
                // Special reboot needed with a reboot or shutdown pending: SpecialUpdate is set to
                // 1 unless it already is.
                if ((ret | Win32.ALUS_REBOOT_REQUIRED) == ret || (ret | Win32.ALUS_SHUTDOWN_REQUIRED) == ret)
                {
                    if (valSpecialUpdate == int.MinValue || valSpecialUpdate != 1)
                    {
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", 1);
                    }
                }
                else
                {
                    int val = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", int.MinValue);
                    if (val == 1)
                    {
                        this.isSpecialUpdate = false;
                    }
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "RetryCount", 0);
                    this.DeleteSpecialUpdateValue();
                }
            }
        }

        /// <summary>
        /// Stores isReleaseMode under HKCU; a bool is saved as its text form, which
        /// Convert.ToBoolean in GetRunningMode reads back.
        /// </summary>
        public void SaveRunningMode()
        {
            RegistryKey subKey = Registry.CurrentUser.CreateSubKey(@"Software\BRIVERIA\BRIVERIA Live Update");
            subKey.SetValue("isReleaseRunningMode", isReleaseMode);
        }

        /// <summary>
        /// One-shot read: the value is deleted after reading, and a missing key or value counts as
        /// release mode.
        /// </summary>
        public bool GetRunningMode()
        {
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);
            if (subKey != null)
            {
                object value = subKey.GetValue("isReleaseRunningMode");
                
                if (value != null)
                {
                    bool returnValue = Convert.ToBoolean(value);
                    subKey.DeleteValue("isReleaseRunningMode");
                    return returnValue;
                }
                else
                    return true;
                
            }
            else
                return true;
        }

        /// <summary>
        /// Sets needReboot and hasInstalledTools from the result flags, with plain success also
        /// counting as installed, then posts the result to WndProc with the message for a new or
        /// resumed install.
        /// </summary>
        private void ActionAfterUpdate(uint updateReturn,bool isKeepUpdating)
        {

            if ((updateReturn | Win32.ALUS_REBOOT_REQUIRED) == updateReturn)
            {
                this.needReboot = true;
            }

            if (updateReturn == Win32.SUCCESS || (updateReturn | Win32.ALUS_SYS_TOOLS_INSTALLED) == updateReturn || (updateReturn | Win32.ALUS_FIRMWARE_INSTALLED) == updateReturn)
            {
                this.hasInstalledTools = true;
            }

            if (isKeepUpdating)
            {
                Message m = Message.Create(hwnd, WM_KEEPUPDATETHREADOVER, new IntPtr(updateReturn), new IntPtr(0));
                Win32Natives.PostMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
                
            }
            else
            {
                Message m = Message.Create(hwnd, WM_UPDATETHREADOVER, new IntPtr(updateReturn), new IntPtr(0));
                Win32Natives.PostMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
            }
        }
        /// <summary>
        /// Same flag handling for a signed result code, always posting the resumed-install message.
        /// </summary>
        private void ActionAfterKeepUpdate(int keepUpdateReturn)
        {
            if ((keepUpdateReturn | Win32.ALUS_REBOOT_REQUIRED) == keepUpdateReturn)
            {
                this.needReboot = true;
            }

            if (keepUpdateReturn == Win32.SUCCESS || (keepUpdateReturn | Win32.ALUS_SYS_TOOLS_INSTALLED) == keepUpdateReturn || (keepUpdateReturn | Win32.ALUS_FIRMWARE_INSTALLED) == keepUpdateReturn)
            {
                this.hasInstalledTools = true;
            }

            Message m = Message.Create(hwnd, WM_KEEPUPDATETHREADOVER, new IntPtr(keepUpdateReturn), new IntPtr(0));
            Win32Natives.PostMessage(m.HWnd, m.Msg, m.WParam, m.LParam);
        }

        /// <summary>
        /// Removes the install progress values (UpdateCount, CurrentUpdate, SelectCount,
        /// TotalItemCount) when present and sets App's check timer back to 10000; with
        /// TotalItemCount gone, the next GetUpdateList restores nothing.
        /// </summary>
        private void DeleteTempRegValue()
        {
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);

            if (subKey != null)
            {
                int tempValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", int.MinValue);
                if (tempValue != int.MinValue)
                {
                    subKey.DeleteValue("UpdateCount");
                }

                string tempValue2 = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "CurrentUpdate", "");
                if (tempValue2 != "")
                {
                    subKey.DeleteValue("CurrentUpdate");
                }

                int tempValue3 = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", int.MinValue);
                if (tempValue3 != int.MinValue)
                {
                    subKey.DeleteValue("SelectCount");
                }

                int tempValue4 = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", int.MinValue);
                if (tempValue4 != int.MinValue)
                {
                    subKey.DeleteValue("TotalItemCount");
                }
                subKey.Close();
            }

            ((App)Application.Current).checkTimeTimer.Interval = 10000;
        }
        /// <summary>
        /// Deletes SpecialUpdate from the settings key when it is present.
        /// </summary>
        private void DeleteSpecialUpdateValue()
        {
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);

            if (subKey != null)
            {
                
                int specialValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SpecialUpdate", int.MinValue);
                if (specialValue != int.MinValue)
                {
                    subKey.DeleteValue("SpecialUpdate");
                }
            }
        }
        /// <summary>
        /// The header checkbox and every row checkbox are switched together.
        /// </summary>
        private void EnableCheckBox()
        {
            this.TitleCheckBox.IsEnabled = true;
            itemList.EnableCheckBox();
        }

        private void DisableCheckBox()
        {
            this.TitleCheckBox.IsEnabled = false;
            itemList.DisableCheckBox();
        }

        /// <summary>
        /// Both states hide the two main buttons and empty the bar and percent label; true shows
        /// the progress canvas with the downloading text, false hides it and clears the status.
        /// </summary>
        private void SetLoadingState(bool isLoading)
        {
            this.CheckUpdateAtOnceButton.Visibility = Visibility.Hidden;
            this.InstallUpdateButton.Visibility = Visibility.Hidden;
            LoadingBarImage.Width = 0;
            UpdatePercentLabel.Content = "";
            
            if (isLoading)
            {
                StatusText.Text = mui.GetString("ID_Status_Download") + "...";
                this.ProgressBarCanvas.Visibility = Visibility.Visible;

            }

            else
            {
                StatusText.Text = "";
                this.ProgressBarCanvas.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        /// <summary>
        /// The header checkbox checks or unchecks all rows through the list.
        /// </summary>
        private void TitleCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.itemList.SelectAllRows(true);
        }

        private void TitleCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.itemList.SelectAllRows(false);
        }

        /// <summary>
        /// Stops every live worker before closing; the engine is told to cancel its update or
        /// registration first, so it stops that work before the thread is aborted.
        /// </summary>
        public void CloseMainWindow()
        {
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

        /// <summary>
        /// Only one registration thread runs at a time; extra clicks while it is alive are ignored.
        /// </summary>
        private void MessageButton_Click(object sender, RoutedEventArgs e)
        {
            if (registerThread != null && registerThread.IsAlive)
            {
                return;
            }

            registerThread = new Thread(new ThreadStart(this.RegisterThreadStart));
            registerThread.Start();
            this.CheckUpdateAtOnceButton.IsEnabled=true;
        }

        /// <summary>
        /// A successful registration refreshes the register panel on the UI thread; on failure the
        /// panel stays as it is.
        /// </summary>
        private void RegisterThreadStart()
        {
            if (UpdateWrapper.Register())
            {
                HideMessageButtonDelegate h = new HideMessageButtonDelegate(this.RefreshAfterRegister);
                this.Dispatcher.BeginInvoke(h, null);
            }
        }
        /// <summary>
        /// Re-queries the engine rather than trusting the thread's result, hiding the panel only
        /// when registration is reported.
        /// </summary>
        private void RefreshAfterRegister()
        {
            if (UpdateWrapper.IsRegistered())
                this.RegisterCan.Visibility = Visibility.Hidden;
            else
                this.RegisterCan.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hands the link's URI to Process.Start, which opens it with the system's handler.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            string linkURL = link.NavigateUri.ToString();
            System.Diagnostics.Process.Start(new ProcessStartInfo(linkURL));
           
        }

        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            link.Foreground = Brushes.Red;
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            link.Foreground = Brushes.White;
        }

        /// <summary>
        /// While a column is being resized, its width is pulled back up to 30 whenever it drops
        /// below that; thumbs outside a column header are ignored.
        /// </summary>
        private void TitleListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb == null)
            {
                return;
            }

            GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;
            if (header != null && header.Column.ActualWidth < 30)
            {
                header.Column.Width = 30;
            }
        }

        /// <summary>
        /// Activating the main window also raises the open error dialog.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (msgRef != null)
            {
                msgRef.Activate();
            }

        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            CheckUpdateAtOnceButton.IsEnabled = true;

        }

        /// <summary>
        /// Repaints the previously selected row in its severity colour, paints the new one white
        /// and fills the detail panel; release time is stored in seconds from
        /// App.ORIGINAL_DATETIME, so 172800 shows the date two days after it.
        /// </summary>
        private void ItemListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (itemList.Count <= 0)
            {
                return;
            }
            int selectedIndex = this.ItemListView.SelectedIndex;
            string criticalSeverity = mui.GetString("ID_Severity_Column_Critical");

            if (lastSelectIndex >= 0)
            {
                if (itemList[lastSelectIndex].Severity == criticalSeverity )
                {
                    itemList[lastSelectIndex].FontColor = new SolidColorBrush(Color.FromRgb((byte)57,(byte)134,(byte)158));
                }
                else
                {
                    itemList[lastSelectIndex].FontColor = new SolidColorBrush(Color.FromRgb((byte)89,(byte)87,(byte)87));
                }
            }

            if (selectedIndex >= 0)
            {
                lastSelectIndex = selectedIndex;
                itemList[selectedIndex].FontColor = Brushes.White;
             
                
                UpdateItem currentItem = itemList[selectedIndex];

                DetailNameTextBlock.Text = currentItem.Name;
                DetailVersionTextBlock.Text = mui.GetString("ID_Version") + ":" + currentItem.Version;
                DateTime dtime = App.ORIGINAL_DATETIME + new TimeSpan(0, 0, currentItem.ReleaseTime);
                DetailDateTextBlock.Text = mui.GetString("ID_Publish_Time") + ":" + dtime.ToString("yyyy/MM/dd");
                DetailDescriptionTextBlock.Text = currentItem.Detail;
                DetailStackPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Space toggles the selected row's checkbox; an unset state is treated as unchecked and
        /// becomes checked.
        /// </summary>
        private void ItemListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                int selectedIndex = this.ItemListView.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    if (itemList[selectedIndex].FirstColumn.IsChecked == true)
                    {
                        itemList[selectedIndex].FirstColumn.IsChecked = false;
                    }
                    else
                    {
                        itemList[selectedIndex].FirstColumn.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by the clicked column, found by comparing its header text with the localized
        /// captions; the selected row's name is remembered first so lastSelectIndex can be moved to
        /// the row's new position.
        /// </summary>
        private void GridViewColumnHeader_Click(Object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader)
            {
                
                GridViewColumn clickedColumn = (e.OriginalSource as GridViewColumnHeader).Column;

                if (clickedColumn != null)
                {
                    string sortBy = "";
                    if (lastSelectIndex >= 0 )
                    {
                        this.previousName = itemList[this.lastSelectIndex].Name;
                    }
                    if (clickedColumn.Header.ToString() == mui.GetString("ID_UpdateList_Severity"))
                    {
                        sortBy = "Severity";
                    }
                    else if (clickedColumn.Header.ToString() == mui.GetString("ID_UpdateList_Item"))
                    {
                        sortBy = "Name";
                    }
                    else if (clickedColumn.Header.ToString() == mui.GetString("ID_UpdateList_Size"))
                    {
                        sortBy = "Size";

                    }

                    this.itemList.SortBy(sortBy);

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

        #region Update List Page

        /// <summary>
        /// Writes the page's choices back to the fields and registry, then has App reschedule; the
        /// critical and recommended values are combo positions, while the others are mapped to enum
        /// values.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.GoToMainPage();

            criticalUpdateValue = CriticalUpdateComboBox.SelectedIndex;
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Critical_Update", CriticalUpdateComboBox.SelectedIndex);

            recommendedUpdateValue = RecommendedUpdateComboBox.SelectedIndex;
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "Recommended_Update", RecommendedUpdateComboBox.SelectedIndex);

            // Positions 0 to 5 map to EveryDay through Every2Months; 6, or no selection (-1),
            // means None.
            switch (CheckUpdateComboBox.SelectedIndex)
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

            // Positions 1 to 7 map to Sunday through Saturday; 0 or anything else means every day.
            switch (InstallDateComboBox.SelectedIndex)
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

            // The position is the hour, e.g. 13 becomes Time.Thirteen; no selection falls back to
            // Twelve.
            switch (InstallTimeComboBox.SelectedIndex)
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
            ((App)Application.Current).SetTaskSchedule();
        }

        /// <summary>
        /// Discards unsaved edits by reloading the settings from the registry into the combo boxes.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.GoToMainPage();
            this.CheckRegistryValues();
            this.RefreshMainPage();
        }

        #endregion

        #region Update Progress Page

        /// <summary>
        /// Aborts any load in progress and returns to the main page with both check buttons usable
        /// again.
        /// </summary>
        private void CancelCheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (loadItemsThread != null)
            {
                loadItemsThread.Abort();
            }
            CheckUpdateButton.IsEnabled = true;
            CheckUpdateAtOnceButton.IsEnabled = true;
            this.GoToMainPage();
            this.RefreshMainPage();
        }

        private void OKCheckButton_Click(object sender, RoutedEventArgs e)
        {
            this.GoBackToPreviousPage();
        }

        private void UpdateListHyperlink_Click(object sender, RoutedEventArgs e)
        {

            this.GoToUpdateListPage();
            CheckUpdateAtOnceButton.IsEnabled = true;
        }

        /// <summary>
        /// A null sender means a programmatic call, which keeps hideErrorMsg. checkTimeTimer runs
        /// at 1000 ms until DeleteTempRegValue, or the return for an empty selection, restores
        /// 10000 ms.
        /// </summary>
        public void InstallUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // A real click clears hideErrorMsg so errors of this install are shown.
            if (sender != null)
                ((App)Application.Current).hideErrorMsg = false;

            isUpdating = true;

            this.GoToMainPage();
            ((App)(Application.Current)).checkTimeTimer.Interval = 1000;

            this.UpdateSettingCanvas.Visibility = Visibility.Hidden;
            this.UpdateListCanvas.Visibility = Visibility.Hidden;
            this.MainPageCanvas.Visibility = Visibility.Visible;
            this.WorkingCan.Visibility = Visibility.Visible;
            this.NoUpdateCan.Visibility = Visibility.Hidden;
            this.CheckingCan.Visibility = Visibility.Hidden;
            this.ProgressBarCanvas.Visibility = Visibility.Visible;
            this.SetCriticalNotice(true);
            this.UpdateSettingButton.IsEnabled = false;
            this.CheckLogsHyperlink.IsEnabled = false;
            this.CriticalLabel.IsEnabled = false;
            this.OptionLabel.IsEnabled = false;

            // The count comes from the checked rows in itemList, while GetSelectItems copies from
            // selectItemIndexList and copies nothing if the two counts differ.
            selectItemCount = this.itemList.GetSelectCount();
            
            if (selectItemCount == 0)
            {
                // Nothing to install: the window leaves the updating state it was just put in.
                isUpdating = false;
                ((App)(Application.Current)).checkTimeTimer.Interval = 10000;
                this.RefreshMainPage();
                return;
            }
            
            // When the self-update item is installed with at least one other item, the count is
            // also written to the text file, LastCheckTime is removed, and the running mode is
            // saved for DoKeepUpdate.
            if (selfUpdateExist && selectItemCount >= 2)
            {
                if (File.Exists(updateInfoTextPath))
                {
                    File.Delete(updateInfoTextPath);
                }


                if (!Directory.Exists(updateInfoFolderPath))
                {
                    Directory.CreateDirectory(updateInfoFolderPath);
                }

                using (StreamWriter rightValue = File.CreateText(updateInfoTextPath))
                {
                    rightValue.WriteLine(selectItemCount);
                    rightValue.Close();
                }

                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\BRIVERIA\BRIVERIA Live Update", true);

                if (subKey != null)
                {
                    int tempValue = (int)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "LastCheckTime", int.MinValue);
                    if (tempValue != int.MinValue)
                    {
                        subKey.DeleteValue("LastCheckTime");
                    }
                }

                this.SaveRunningMode();


            }
            // These values let DoKeepUpdate resume after an interruption; DeleteTempRegValue
            // removes them when the install ends.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "UpdateCount", 0);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "SelectCount", selectItemCount);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update", "TotalItemCount", itemCount);
            // Row checkboxes stay disabled during the install so the selection cannot change under
            // the worker.
            DisableCheckBox();
            this.SetLoadingState(true);

            updateThread = new Thread(new ThreadStart(this.UpdateThreadStart));
            updateThread.Start();
            CheckUpdateAtOnceButton.IsEnabled = true;
        }


        /// <summary>
        /// Asks for confirmation only while the update thread is alive; on Yes the engine is told
        /// to cancel and the thread is joined, then the rows are cleared and a forced reload is
        /// queued.
        /// </summary>
        private void CancelInstallButton_Click(object sender, RoutedEventArgs e)
        {
            if (updateThread != null && updateThread.IsAlive)
            {
                string updateInterrupt = mui.GetString("ID_CANCEL_CONFIRM");
                string updateTitile = mui.GetString("ID_Window_Title");
                MessageBoxResult result = MessageBox.Show(this,
                        updateInterrupt,
                        updateTitile,
                        MessageBoxButton.YesNo);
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
            if (updateThread != null)
            {
                // Join blocks the UI thread until the update worker returns; if the thread already
                // ended it returns at once.
                updateThread.Join();
            }
            isUpdateCancel = false;
            this.itemList.ClearList();
            this.SetLoadingState(false);
                
            object[] para = { true };
            RefreshAfterUpdateDelegate r = new RefreshAfterUpdateDelegate(this.RefreshAfterUpdate);
            this.Dispatcher.BeginInvoke(r, para);

        }

        /// <summary>
        /// A real click clears hideErrorMsg; a null sender from WndProc keeps it. The checking page
        /// stays up until WM_LOADITEMSTHREADOVER arrives.
        /// </summary>
        public void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if(sender != null)
                ((App)Application.Current).hideErrorMsg = false;
            this.GoToCheckUpdatePage();
            this.RefreshAfterUpdate(false);
            CheckUpdateAtOnceButton.IsEnabled = false;
            
        }
        #endregion

        #region Update Selection Page

        /// <summary>
        /// When the list contains the self-update item, installing requires its row to be checked;
        /// otherwise the user is told and the click ends once the box returns OK.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (selfUpdateExist)
            {
                bool isSelf = false;

                foreach (UpdateItem item in itemList)
                {
                    if (item.Name == this.selfUpdateString
                        && !item.Name.ToLower().Contains(@"test item")
                        && !item.Name.Contains("测试")
                        && !item.Name.Contains("測試"))
                    {
                        isSelf = item.FirstColumn.IsChecked == true ? true : false;
                        break;
                    }
                }

                if (!isSelf)
                {
                    string updateInterrupt = mui.GetString("ID_ERROR_NEW_LIVEUPDATE");
                    string updateTitile = mui.GetString("ID_Window_Title");
                    MessageBoxResult result = MessageBox.Show(this,
                            updateInterrupt,
                            updateTitile,
                            MessageBoxButton.OK);
                    if (result == MessageBoxResult.OK)
                    {
                        return;
                    }
                 }
            }

            // The checked rows become the committed selection before the install starts with a
            // null sender.
            this.SaveSelectedItems();
            
            this.RefreshMainPage();
            this.GoToMainPage();
            this.InstallUpdateButton_Click(null, null);


        }

        /// <summary>
        /// Throws away checkbox changes made on the list page by restoring the committed selection.
        /// </summary>
        private void CancelSelectButton_Click(object sender, RoutedEventArgs e)
        {
            this.CheckSelectItems();
            this.RefreshMainPage();
            this.GoToMainPage();
        }
        #endregion

        #region View Update Details Page

        /// <summary>
        /// A new log window is created when none exists or the previous one is no longer loaded;
        /// otherwise the open one is restored and activated.
        /// </summary>
        public void CheckLogsHyperLink_Click(object sender, RoutedEventArgs e)
        {
            if (this.logWindow == null)
            {
                this.logWindow = new LogWindow_middle(this);
                logWindow.Title = mui.GetString("ID_Window_Title");
                this.logWindow.Show();
            }
            else if (!logWindow.IsLoaded)
            {
                this.logWindow = new LogWindow_middle(this);
                logWindow.Title = mui.GetString("ID_Window_Title");
                this.logWindow.Show();
            }
            else
            {
                this.logWindow.WindowState = WindowState.Normal;
                this.logWindow.Activate();
            }
            CheckUpdateAtOnceButton.IsEnabled = true;
        }
        #endregion



        #region Hide and Close Functions

        /// <summary>
        /// Page 3 (checking) has no case of its own and falls back to the main page like any
        /// unknown value.
        /// </summary>
        private void GoBackToPreviousPage()
        {
            switch (this.pageFlag)
            {
                case 0:
                    this.GoToMainPage();
                    break;
                case 1:
                    this.GoToUpdateListPage();
                    break;
                case 2:
                    this.GoToUpdateSettingPage();
                    break;
                default:
                    this.GoToMainPage();
                    break;
            }
        }

        /// <summary>
        /// Shows only the main canvas; which panel inside it is visible is left to the caller.
        /// </summary>
        public void GoToMainPage()
        {
            MainPageCanvas.Visibility = Visibility.Visible;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            
            this.SetCriticalNotice(true);
            this.pageFlag = 0;
        }

        /// <summary>
        /// Opening the list clears the row highlight and resets the rows to the committed
        /// selection, so checks left unsaved on an earlier visit are dropped.
        /// </summary>
        public void GoToUpdateListPage()
        {
            ItemListView.SelectedIndex = -1;
            this.CheckSelectItems();
            MainPageCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Visible;
            this.pageFlag = 1;
            lastSelectIndex = -1;
        }

        /// <summary>
        /// Shows the checking panel and hides the critical notice; pageFlag 3 marks the checking
        /// state.
        /// </summary>
        public void GoToCheckUpdatePage()
        {

            MainPageCanvas.Visibility = Visibility.Visible;
            UpdateSettingCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            NoUpdateCan.Visibility = Visibility.Hidden;
            WorkingCan.Visibility = Visibility.Hidden;
            CheckingCan.Visibility = Visibility.Visible;
            this.SetCriticalNotice(false);
            this.pageFlag = 3;
        }

        /// <summary>
        /// Leaving the list page for settings also drops unsaved checkbox changes.
        /// </summary>
        private void GoToUpdateSettingPage()
        {
            if (this.pageFlag == 1)
            {
                this.CheckSelectItems();
            }
            MainPageCanvas.Visibility = Visibility.Hidden;
            UpdateListCanvas.Visibility = Visibility.Hidden;
            UpdateSettingCanvas.Visibility = Visibility.Visible;
            this.pageFlag = 2;
        }

        /// <summary>
        /// selectItemIndexList holds updateItems indexes, which each checkbox keeps as its
        /// DataContext. This method pushes them back onto the checkboxes.
        /// </summary>
        private void CheckSelectItems()
        {

            // Example: with committed positions {0, 3}, checkboxes whose DataContext is 0 or 3 are
            // checked and all others unchecked.
            if (itemList.Count > 0)
            {
                for (int i = 0; i < itemList.checkBoxList.Count; i++)
                {
                    if (this.selectItemIndexList.Contains((int)itemList.checkBoxList[i].DataContext))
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
        /// Captures the checked rows' updateItems indexes as the saved selection. An empty list
        /// leaves the selection empty.
        /// </summary>
        private void SaveSelectedItems()
        {
            // The list is cleared first, so with no rows the committed selection ends up empty.
            this.selectItemIndexList.Clear();
            if (itemList.Count > 0)
            {
                for (int i = 0; i < itemList.checkBoxList.Count; i++)
                {
                    if (itemList.checkBoxList[i].IsChecked == true)
                    {
                        this.selectItemIndexList.Add((int)itemList.checkBoxList[i].DataContext);
                    }

                }
            }
        }

        #endregion
        #region Error Interrupt

        /// <summary>
        /// Shows at most one error dialog, and none while App.hideErrorMsg is set; the window is
        /// disabled behind a gray mask until RecoveryFromErrorMessage reverses it.
        /// </summary>
        private void ShowErrorMessage(string content)
        {
            if (msgRef != null)
            {
                return;
            }

            if (((App)Application.Current).hideErrorMsg)
            {
                return;
            }
            
            this.GrayMask.Visibility = Visibility.Visible;
            this.IsEnabled = false;
            ErrorMsg_middle msg = new ErrorMsg_middle(this, content);
            msg.Show();
            this.msgRef = msg;
        }

        /// <summary>
        /// Re-enables the window, removes the mask and restores the links that RefreshMainPage
        /// could not enable while the dialog was open.
        /// </summary>
        public void RecoveryFromErrorMessage()
        {
            this.msgRef = null;
            this.IsEnabled = true;
            this.GrayMask.Visibility = Visibility.Hidden;
            if (needEnableLink)
            {
                this.UpdateSettingButton.IsEnabled = true;
                this.CheckLogsHyperlink.IsEnabled = true;
                this.CriticalLabel.IsEnabled = true;
                this.OptionLabel.IsEnabled = true;
                needEnableLink = false;
            }
        }

        /// <summary>
        /// The notice is shown only when asked for and the critical setting is at position 0; it
        /// sits at 194.4 over the no-updates panel or 304.8 over the working panel, and otherwise
        /// it is hidden and moved to -1.
        /// </summary>
        private void SetCriticalNotice(bool shown)
        {
            if (shown && criticalUpdateValue == 0)
            {
                if (this.NoUpdateCan.Visibility == Visibility.Visible)
                {
                    Canvas.SetTop(CriticalNotice, 194.40);
                    this.CriticalNotice.Visibility = Visibility.Visible;
                }
                else if (this.WorkingCan.Visibility == Visibility.Visible)
                {
                    Canvas.SetTop(CriticalNotice, 304.8);
                    this.CriticalNotice.Visibility = Visibility.Visible;
                }
                else
                {
                    Canvas.SetTop(CriticalNotice, -1);
                    this.CriticalNotice.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Canvas.SetTop(CriticalNotice, -1);
                this.CriticalNotice.Visibility = Visibility.Hidden;
            }
        }
        #endregion

    }
}
