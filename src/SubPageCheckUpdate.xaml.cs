/*
 * Runs the install step of the update wizard. When the page loads it disables the shared setting,
 * history and exit controls, counts the items chosen on the previous page, starts a one-second
 * progress timer and hands the list to a background thread. For each item marked "Y", the thread
 * downloads it with retries, marks it "D", unzips it and calls SetUp on the extracted folder, and
 * then raises CurrentUpdateItem. On the UI thread, each tick of the timer combines that counter
 * with a progress value read from the registry into one percentage. When the loop ends, the thread
 * stops the timer and, through the dispatcher, goes to the success page, or to the check-network
 * page if anything failed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using LiveUpdate.Resource.DataStructures;
using LiveUpdate.Resource.Global;
using LiveUpdate.Resource.Manipulation;
using System.Windows.Threading;
using Microsoft.Win32;
using System.IO;
using System.Threading;


namespace LiveUpdate
{
    /// <summary>
    /// 版本控制工具更新操作介面
    /// </summary>
    public partial class SubPageCheckUpdate : Page
    {
        //更新框需要更新的項目
        private List<UpdateItemInfo> UpdateList = new List<UpdateItemInfo>();
        //歷史記錄項目
        private List<UpdateItemInfo> UpdateHistoryList = new List<UpdateItemInfo>();
        private AccessRegistry pRegistry = new AccessRegistry();
        /// <summary>
        /// Total of items marked "Y" or "D", counted once in ShowInstallProgressPercent and used as
        /// the divisor of the progress percentage.
        /// </summary>
        private int UpdateCount;
        /// <summary>
        /// Number of finished items; the install thread increments it and the timer tick reads it
        /// on the UI thread.
        /// </summary>
        private int CurrentUpdateItem;
        /// <summary>
        /// Value of CurrentUpdateItem seen at the last successful progress calculation, used to
        /// notice when the worker has moved on to the next item.
        /// </summary>
        private int localCurrentUpdateItem;

        /// <summary>
        /// Created in ShowInstallProgressPercent before the install thread starts, so it already
        /// exists when the thread stops it after its loop.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Used with Dispatcher.Invoke so the background thread can run navigation methods on the
        /// UI thread.
        /// </summary>
        private delegate void VoidVoidDelegate();

        public SubPageCheckUpdate()
        {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(SubPageCheckUpdate_Loaded);
        }

        private void ShowInstallProgressPercent()
        {
            // Shows the stored global percent straight away, so the text has a value before the
            // first tick one second later.
            InstallProgressPercent.Text = Global.iGetInstallProgressPercent.ToString() + "%";

            if (Application.Current.Properties["SelectedItems"] != null)
            {
                // This also fills UpdateList, which InstallSoftwareAndBIOS passes to the thread,
                // so this method must run before it.
                UpdateList = Application.Current.Properties["SelectedItems"] as List<UpdateItemInfo>;
                for (int i = 0; i < UpdateList.Count; i++)
                {
                    // "Y" items are still to be installed; "D" items already count as finished.
                    // For example, three "Y" and one "D" give UpdateCount 4 and CurrentUpdateItem
                    // 1, so progress starts at 25%.
                    if (UpdateList[i].m_Checked == "Y")
                    {
                        UpdateCount++;
                    }
                    else if (UpdateList[i].m_Checked == "D")
                    {
                        UpdateCount++;
                        CurrentUpdateItem++;
                    }
                }
            }

            // Starting equal to the counter keeps the first tick from resetting the registry
            // progress value.
            localCurrentUpdateItem = CurrentUpdateItem;
            try
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(InstallProgressCallback);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ShowInstallProgressPercent(): " + ex.Message);
                if (dispatcherTimer.IsEnabled)
                {
                    dispatcherTimer.Stop();
                }
            }
        }

        private void InstallProgressCallback(object sender, EventArgs e)
        {
			// to fixed that it will be reduce after reaching 100%
            int value = GetInstallProgressPercent();
            // Only values above 100 are changed, so the -1 failure value still reaches the check
            // below, and on -1 the displayed text is left unchanged.
            value = (value > 100) ? 100 : value;
            if (value != -1)
            {                
                Global.iGetInstallProgressPercent = value;
                InstallProgressPercent.Text = Global.iGetInstallProgressPercent.ToString() + "%";
            }
        }

        private int GetInstallProgressPercent()
        {
            double progress = 0;
            double allprogress = 0;
            string strprogress = string.Empty;
            // Read once, because the install thread raises CurrentUpdateItem while this runs.
            int currentUpdateItem = CurrentUpdateItem;
            try
            {
                // When the counter has moved since the last tick, Progress is reset to "0" so the
                // new item starts from zero rather than from the previous item's last value; if
                // the write fails, 0 is returned and the local copy is not updated, so the next
                // tick tries the reset again.
                if (localCurrentUpdateItem != currentUpdateItem)
                {
                    bool bWriteReg = pRegistry.WriteRegistry(Registry.LocalMachine,
                                                        "SOFTWARE\\OBSAZA\\OmniStore\\CommandlineTool", "Progress", "0", RegistryValueKind.String);
                    if (!bWriteReg)
                    {
                        return 0;
                    }
                }

                strprogress = pRegistry.ReadRegistry(Registry.LocalMachine,
                                                    "SOFTWARE\\OBSAZA\\OmniStore\\CommandlineTool", "Progress");
                // A missing or empty value returns -1, which leaves the shown percentage as it
                // was.
                if (string.Empty == strprogress)
                {
                    return (-1);
                }

                if (null == strprogress)
                {
                    return (-1);
                }

                try
                {
                    // Text that does not parse as a number also yields -1.
                    if (double.TryParse(strprogress, out progress))
                    {
                        ; //do nothing
                    }
                    else
                    {
                        return -1;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("GetInstallProgressPercent() :Double.TryParse " + ex.Message);
                    return -1;
                }

                // The registry value is scaled by 100/(2*UpdateCount), and finished items add
                // whole shares by integer division. For example, a value of 1 with UpdateCount 4
                // and one item done gives 12.5 + 25 = 37.5. With UpdateCount 0, the integer
                // division throws and the outer catch returns -1.
                allprogress = progress * 100 / (2 * UpdateCount) + currentUpdateItem * 100 / UpdateCount;

                // Once every counted item is finished the result is pinned to 100, whatever the
                // registry holds.
                if (currentUpdateItem >= UpdateCount)
                {
                    allprogress = 100;
                }
                // The counter is recorded only after a successful calculation, so a failed tick
                // still sees the change next time.
                localCurrentUpdateItem = currentUpdateItem;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("GetInstallProgressPercent(): " + ex.Message);
                return -1;
            }

            // The cast truncates, so 37.5 is shown as 37.
            return (int)allprogress;
        }

        /// <summary>
        /// Looks up controls that other pages stored in Application.Current.Properties and disables
        /// each one; a missing entry is only logged and the rest are still handled. The success
        /// page later re-enables the exit button.
        /// </summary>
        private void DisableControl()
        {
            if (Application.Current.Properties["SettingButton"] != null)
            {
                global::ObroDor.SYSAZA.Controls.ImageButton setting_btn = Application.Current.Properties["SettingButton"] as global::ObroDor.SYSAZA.Controls.ImageButton;
                setting_btn.IsEnabled = false;
            }
            else
            {
                Logger.WriteLog("Application.Current.Properties[SettingButton] == null");
            }

            if (Application.Current.Properties["UpdateHistory"] != null)
            {
                TabItem pHistoryTabItem = Application.Current.Properties["UpdateHistory"] as TabItem;
                pHistoryTabItem.IsEnabled = false;
            }
            else
            {
                Logger.WriteLog("Application.Current.Properties[UpdateHistory] == null");
            }

            if (Application.Current.Properties["ExitButton"] != null)
            {
                global::ObroDor.SYSAZA.Controls.ImageButton exit_btn = Application.Current.Properties["ExitButton"] as global::ObroDor.SYSAZA.Controls.ImageButton;
                exit_btn.IsEnabled = false;
            }
            else
            {
                Logger.WriteLog("Application.Current.Properties[ExitButton] == null");
            }
        }

        /// <summary>
        /// The order matters: the controls are locked first, and ShowInstallProgressPercent fills
        /// UpdateList and creates the timer before the thread that uses both is started. Any
        /// exception is logged and the page stays as it is.
        /// </summary>
        private void SubPageCheckUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DisableControl();
                CancelButton.IsEnabled = false;
                this.ShowInstallProgressPercent();
                this.InstallSoftwareAndBIOS();
            }
            catch (Exception exception)
            {
                Logger.WriteLog(exception.Message);
            }
        }

        private void InstallSoftwareAndBIOS()
        {
            if (Application.Current.Properties["SelectedItems"] != null)
            {
                // Downloads go to a Download folder under the process's current directory, which
                // is created if it is absent.
                string localdir = System.Environment.CurrentDirectory;
                string DownloadPath = localdir + "\\Download\\";

                if (!Directory.Exists(DownloadPath))
                {
                    Directory.CreateDirectory(DownloadPath);
                }

                try
                {
                    (System.Windows.Application.Current as App).LoadAndInstallAsyncThread = new System.Threading.Thread(this.DownloadAndInstallPackageThread);
                    (System.Windows.Application.Current as App).LoadAndInstallAsyncThread.Start(UpdateList);
                }
                catch (Exception ee)
                {
                    Logger.WriteLog("InstallSoftwareAndBIOS: " + ee.Message);
                }
            }
            else
            {
                Logger.WriteLog("Application.Current.Properties[SelectedItems] == null");
            }
        }

        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
        }

        //進入下載安裝軟體與BIOS線程
        private void DownloadAndInstallPackageThread(object parameter)
        {
            // The thread gets the list filled by ShowInstallProgressPercent as its object
            // parameter.
            List<UpdateItemInfo> pUpdateList = new List<UpdateItemInfo>();
            pUpdateList = parameter as List<UpdateItemInfo>;

            ManageHistory pManageHis = new ManageHistory();
            DeCompress pUnzip = new DeCompress();
            ConnectServer pConnectServer = new ConnectServer();
            InstallPackage pInstallPackage = new InstallPackage();
            CommonOperation pCommonOperation = new CommonOperation();

            ManageUpdate pManageUpdate = new ManageUpdate();
            int iReturnDownload;
            bool isFatal = false;
            string localdir = string.Empty;
            string DownloadPath = string.Empty;

            try
            {
                // ServerConnectStatus is reset to 0 at the start; a failed download later sets it
                // to 1 for a network failure (code 2) or 255 for any other code.
                pRegistry.CreateAndWriteRegistry(Registry.LocalMachine, @"SOFTWARE\BRIVERIA\LiveUpdate", "ServerConnectStatus", 0, RegistryValueKind.DWord);
            }
            catch (Exception ee)
            {
                Logger.WriteLog("CreateAndWriteRegistry:" + ee.Message);
            }

            try
            {
                localdir = System.Environment.CurrentDirectory;
                DownloadPath = localdir + "\\Download\\";

                if (!Directory.Exists(DownloadPath))
                {
                    Directory.CreateDirectory(DownloadPath);
                }
            }
            catch (Exception ee)
            {
                Logger.WriteLog(ee.Message);
            }

            // Only items marked "Y" are processed; "D" items were already counted as done.
            for (int k = 0; k < pUpdateList.Count; k++)
            {
                if (pUpdateList[k].m_Checked == "Y")
                {
                    iReturnDownload = 3;  // 0-成功 1-linux連線error 2-網路連線error  3-其它problem

                    // Allows up to 10 download attempts; the return codes are the same as those
                    // noted above.
                    iReturnDownload = DownloadBreakProcess(DownloadPath, pUpdateList[k].m_ID, 10);

                    try
                    {
                        // Any failed download ends the whole loop, so items after it are not
                        // touched.
                        if (iReturnDownload != 0)
                        {
                            isFatal = true;
                            if (iReturnDownload == 2)
                            {
                                pRegistry.CreateAndWriteRegistry(Registry.LocalMachine, @"SOFTWARE\BRIVERIA\LiveUpdate", "ServerConnectStatus", 1, RegistryValueKind.DWord);
                            }
                            else
                            {
                                pRegistry.CreateAndWriteRegistry(Registry.LocalMachine, @"SOFTWARE\BRIVERIA\LiveUpdate", "ServerConnectStatus", 255, RegistryValueKind.DWord);
                            }
                            break;
                        }

                        // The item is marked "D" by name and the list is published again.
                        // pUpdateList[k] is then read from the returned list, so k must still
                        // address the same item there.
                        pUpdateList = pManageUpdate.SetUpdateListChecked(pUpdateList, pUpdateList[k].m_Name, "D");
                        Application.Current.Properties["SelectedItems"] = pUpdateList;
                        // The archive is expected at Download\<m_ID>.zip and is extracted into
                        // Download\<m_ID>\.
                        string FullFileName = DownloadPath + pUpdateList[k].m_ID + ".zip";

                        string Temp = DownloadPath + pUpdateList[k].m_ID + "\\";

                        if (pUnzip.UnZipFile(FullFileName, Temp))
                        {
                            //liveupdate不housekeeping，其它軟體housekeeping
                            if (pUpdateList[k].m_Name.ToUpper() != "LIVEUPDATE")
                            {
                                // Items named LiveUpdate (in any letter case) are extracted but
                                // not set up or written to history.
                                if (pInstallPackage.SetUp(Temp, "install.cmd", null, true))
                                {
                                    //如果安装BIOS或Software成功，则记录到历史记录文件
                                    pManageHis.AppendHistoryFile(pUpdateList[k]);
                                }
                                else
                                {
                                    isFatal = true;
                                    Logger.WriteLog("Install BIOS or Software: install" + FullFileName + "failed");
                                }
                            }
                        }
                        else
                        {
                            isFatal = true;
                            Logger.WriteLog("Install BIOS or Software: UnZipFile failed...");
                        }
                        // The item counts as processed even if its unzip or setup failed, so
                        // progress still advances; an exception skips this increment.
                        CurrentUpdateItem++;
                    }
                    catch (Exception eeeeee)
                    {
                        // An exception marks the run as failed but the loop goes on with the next
                        // item.
                        isFatal = true;
                        Logger.WriteLog(eeeeee.Message);
                    }
                }
            }

            try
            {
                if (dispatcherTimer.IsEnabled)
                {
                    dispatcherTimer.Stop();
                }

                if (isFatal)
                {   //只要有一个遇到问题则跳转到"check network"窗口
                    // Invoke blocks this thread until the UI thread has run the navigation.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
                }
                else
                {
                    // The downloaded archives and extracted folders are deleted only when every
                    // item succeeded; after a failure they stay on disk.
                    pCommonOperation.DeleteFolder(DownloadPath);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageInstallSuccess));
                }
            }
            catch (Exception ee)
            {
                Logger.WriteLog(ee.Message);
            }
        }

        /// <summary>
        /// Returns 0 on success, 2 when the network stays down, or 3 for other problems. A nonzero
        /// download result is retried up to TryCount times, and the last result is returned.
        /// </summary>
        private int DownloadBreakProcess(string DownloadFullPath, string m_ID, int TryCount)
        {
            int iReturnDownload = 3;

            try
            {
                ConnectServer pConnectServer = new ConnectServer();
                for (int i = 0; i < TryCount; i++)
                {
                    int iWait = 0;
                    // Waits one second at a time for the network; after 61 failed checks, about a
                    // minute, it gives up with 2 without trying further attempts.
                    while (pConnectServer.GetNetworkStatus() == false)
                    {
                        Thread.Sleep(1000);
                        iWait++;
                        if (iWait > 60)
                        {
                            return 2;
                        }
                    }

                    iReturnDownload = pConnectServer.DownloadRemoteFile(DownloadFullPath, m_ID);
                    if (iReturnDownload == 0)
                    {
                        string sInprocessing = pRegistry.ReadRegistry
                                                    (Registry.LocalMachine,
                                                     "SOFTWARE\\OBSAZA\\OmniStore\\CommandlineTool", "Inprocessing");

                        // Even after a successful download, an Inprocessing value beginning with
                        // "1" turns the result into 3 and stops retrying.
                        if ((!(string.Empty == sInprocessing) && null != sInprocessing) && sInprocessing.IndexOf("1") == 0)
                        {
                            iReturnDownload = 3;
                            break;                            
                        }
                        else
                        {
                            //"下載成功"
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during the attempts is reported as 3.
                return 3;
            }

            return iReturnDownload;
        }

        //跳转到"安装成功信息"窗口
        private void NavigateToSubPageInstallSuccess()
        {
            this.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageInstallSuccess.xaml"));
        }

        //跳轉到"Check Network"窗口在本次升级没有成功的情况下
        private void NavigateToSubPageCheckNetwork()
        {
            // Records that the failure came from the install step, whereas the loading page sets
            // loading_tryagain.
            Global.TryAgainFlag = TryAgainType.checkupdate_tryagain;            

            MainWindow pMainWindow = App.Current.MainWindow as MainWindow;
            // Navigates through the main window's frame rather than this page's own
            // NavigationService.
            pMainWindow.MainFrame.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageCheckNetwork.xaml"));
        }
    }
}
