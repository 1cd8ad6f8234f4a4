/*
 * Installs a new copy of the application while showing a progress percentage. On load it disables
 * the Exit and Cancel buttons and starts a one-second DispatcherTimer that polls a progress value
 * in the registry. It then starts a worker thread, stored on App, that downloads a zip named by
 * the second startup argument. The worker unpacks the zip into C:\Windows\Temp and runs
 * install.cmd from there. The worker and the timer share dispatcherTimer and
 * SelfInstallCompleteFlag. The worker records the outcome in the ServerConnectStatus registry
 * value and marshals navigation to the UI thread: success goes to SubPageUpdateSelfSuccess, and
 * any failure goes to SubPageCheckNetwork with TryAgainFlag set to 3.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Timers;
using System.Windows.Automation;
using System.Windows.Threading;
using Microsoft.Win32;
using LiveUpdate.Resource.Manipulation;
using Global = LiveUpdate.Resource.Global;

namespace LiveUpdate
{
    public partial class SubPageCheckUpdateSelf : Page
    {
        /// <summary>
        /// Created in ShowSelfInstallProgressPercent before the worker starts; the worker reads
        /// IsEnabled and stops the timer on every completion path.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        private AccessRegistry pRegistry = new AccessRegistry();
        /// <summary>
        /// Set by the worker thread only after install.cmd succeeds; once it is set,
        /// GetSelfInstallProgressPercent reports 100 no matter what the registry says.
        /// </summary>
        private bool SelfInstallCompleteFlag;

        public SubPageCheckUpdateSelf()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SubPageCheckUpdateSelf_Loaded);
        }

        void SubPageCheckUpdateSelf_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Exit按鈕失效
                if (Application.Current.Properties["ExitButton"] != null)
                {
                    ObroDor.SYSAZA.Controls.ImageButton StopScanButton = Application.Current.Properties["ExitButton"] as ObroDor.SYSAZA.Controls.ImageButton;
                    StopScanButton.IsEnabled = false;
                }
                #endregion

                // Exit and Cancel are both disabled before the worker starts, so neither button
                // can close the window through its handler while the install runs.
                CancelButton.IsEnabled = false;
                // The timer must exist before InstallLiveUpdate starts the worker, because every
                // worker path reads dispatcherTimer.IsEnabled.
                ShowSelfInstallProgressPercent();
                InstallLiveUpdate();
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
            }
        }

        private void ShowSelfInstallProgressPercent()
        {
            // Shows the last stored percentage at once, so the text is filled before the first
            // tick, one second later.
            SelfInstallProgressPercent.Text = Global.Global.iGetInstallProgressPercent.ToString() + "%";
            try
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                dispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog("ShowSelfInstallProgressPercent(): " + ex.Message);
                if (dispatcherTimer.IsEnabled)
                {
                    dispatcherTimer.Stop();
                }
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            int iRtn = GetSelfInstallProgressPercent();
            // Values above 100 are clamped to 100. A result of -1 means the progress could not be
            // read, so the previously shown text stays.
            iRtn = iRtn > 100 ? 100 : iRtn;
            if (iRtn != -1)
            {
                Global.Global.iGetInstallProgressPercent = iRtn;
                SelfInstallProgressPercent.Text = Global.Global.iGetInstallProgressPercent.ToString() + "%";
            }
        }

        private int GetSelfInstallProgressPercent()
        {
            double iRtn = 0.0;

            try
            {
                string strValue = pRegistry.ReadRegistry(Registry.LocalMachine, "SOFTWARE\\ECAREME\\OmniStore\\CommandlineTool", "Progress");
                // A missing key or value makes ReadRegistry return null, and an empty or
                // non-numeric string is treated the same way; all three cases return -1.
                if (strValue == string.Empty)
                {
                    return -1;
                }
                else if (strValue == null)
                {
                    return -1;
                }
                else if (!Double.TryParse(strValue, out iRtn))
                {
                    return -1;
                }

                // The stored figure is scaled as a fraction and then halved, so it can only cover
                // the first half of the bar: "0.6" gives 30 and "1" gives 50. The int cast
                // truncates, so "0.333" gives 16.
                double value = iRtn * 100 / 2;
                if (SelfInstallCompleteFlag)
                {
                    value = 100;
                }

                return (int)value;
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog("GetSelfInstallProgressPercent(): " + ex.Message);
                return -1;
            }
        }

        private void InstallLiveUpdate()
        {
            // ElementAt throws when fewer than two startup arguments exist; the Loaded handler
            // catches and logs it, and the worker then never starts while the timer keeps polling.
            Args s_into = new Args();
            s_into.ArgPath = Global.Global.Args.ElementAt(0);
            s_into.ArgName = Global.Global.Args.ElementAt(1);

            (Application.Current as App).UpdateSelfAsyncThread = new Thread(new ParameterizedThreadStart(UpdateSelfThread));
            (Application.Current as App).UpdateSelfAsyncThread.Start(s_into);
        }

        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Runs on the worker thread started by InstallLiveUpdate. Page navigation is done only
        /// through Dispatcher.Invoke, because NavigationService belongs to the UI thread.
        /// </summary>
        private void UpdateSelfThread(object parameter)
        {
            Args s_Args = new Args();
            s_Args = (Args)parameter;

            ConnectServer pServer = new ConnectServer();
            InstallPackage pInstall = new InstallPackage();
            int value = 3;
            Global.CommonOperation pCommOperation = new Global.CommonOperation();
            string strProgramCurrentFullPath = string.Empty;
            string strProgramDownloadPath = string.Empty;

            try
            {
                // ServerConnectStatus is reset to 0 at the start; a failed download later sets it
                // to 1 when the network never came up or to 255 for any other failure.
                pRegistry.CreateAndWriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "ServerConnectStatus", 0, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog("CreateAndWriteRegistry:" + ex.Message);
            }

            try
            {
                // The Download folder is placed under the process's current working directory,
                // which is not necessarily the executable's folder.
                strProgramCurrentFullPath = Environment.CurrentDirectory;
                strProgramDownloadPath = strProgramCurrentFullPath + "\\Download\\";
                if (!System.IO.Directory.Exists(strProgramDownloadPath))
                {
                    System.IO.Directory.CreateDirectory(strProgramDownloadPath);
                }
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
            }

            // The call makes up to 10 attempts. A result of 0 means the zip was downloaded, 2
            // means the network stayed down, and any other value is treated as a failure.
            value = SelfDownloadBreakProcess(strProgramDownloadPath, s_Args.ArgName, 10);
            try
            {
                if (value != 0)
                {
                    try
                    {
                        if (value == 2)
                        {
                            pRegistry.CreateAndWriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "ServerConnectStatus", 1, RegistryValueKind.DWord);
                        }
                        else
                        {
                            pRegistry.CreateAndWriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "ServerConnectStatus", 255, RegistryValueKind.DWord);
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.Logger.WriteLog(ex.Message);
                    }

                    if (dispatcherTimer.IsEnabled)
                    {
                        dispatcherTimer.Stop();
                    }
                    // Invoke blocks the worker until navigation to the failure page has run on the
                    // UI thread.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
                }
                else
                {
                    // With ArgName "Pkg", the worker unpacks "<cwd>\Download\Pkg.zip" into
                    // "C:\Windows\Temp\Pkg\" and runs install.cmd from that folder.
                    string strDownloadFullFileName = strProgramDownloadPath + s_Args.ArgName + ".zip";
                    string strTempDirectory = "C:\\Windows\\Temp\\" + s_Args.ArgName + "\\";

                    DeCompress pDeCompress = new DeCompress();
                    if (!System.IO.Directory.Exists(strTempDirectory))
                    {
                        System.IO.Directory.CreateDirectory(strTempDirectory);
                    }

                    if (pDeCompress.UnZipFile(strDownloadFullFileName, strTempDirectory))
                    {
                        if (pInstall.SetUp(strTempDirectory, "install.cmd", null, true))
                        {
                            Global.Logger.WriteLog("install LiveUpdate success");
                            // delete all files in temp directory
                            pCommOperation.DeleteFolder(strTempDirectory);
                            // Set before the timer is stopped, so a tick that is already queued
                            // reports 100 rather than a halved registry figure.
                            SelfInstallCompleteFlag = true;
                            if (dispatcherTimer.IsEnabled)
                            {
                                dispatcherTimer.Stop();
                            }
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageUpdateSelfSuccess));
                        }
                        else
                        {
                            if (dispatcherTimer.IsEnabled)
                            {
                                dispatcherTimer.Stop();
                            }
                            Global.Logger.WriteLog("install LiveUpdate failed");
                            pCommOperation.DeleteFolder(strTempDirectory);
                            // An install failure also removes the temp folder before the worker
                            // moves to the failure page, as the success path does.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
                        }
                    }
                    else
                    {
                        if (dispatcherTimer.IsEnabled)
                        {
                            dispatcherTimer.Stop();
                        }
                        Global.Logger.WriteLog("UnZipFile failed");
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Makes up to TryCount attempts. Before each download it polls the network once a second
        /// and gives up with 2 after 61 failed checks, about a minute. A download result of 0 ends
        /// the loop, and the Inprocessing value then decides whether that counts as success. A
        /// nonzero download result retries, and after the last try that result is returned. A
        /// TryCount of 0 returns 3, and so does any exception.
        /// </summary>
        private int SelfDownloadBreakProcess(string DownloadFullPath, string m_ID, int TryCount)
        {
            int value = 3;
            try
            {
                ConnectServer pServer = new ConnectServer();
                for (int iConnectCount = 0; iConnectCount < TryCount; iConnectCount++)
                {
                    int iNetWorkMinuteCount = 0;
                    while (!pServer.GetNetworkStatus())
                    {
                        System.Threading.Thread.Sleep(1000);
                        iNetWorkMinuteCount++;
                        if (iNetWorkMinuteCount > 60)
                        {
                            return 2;
                        }
                    }

                    value = pServer.DownloadRemoteFile(DownloadFullPath, m_ID);
                    if (value == 0)
                    {
                        string strValue = pRegistry.ReadRegistry(Registry.LocalMachine, "SOFTWARE\\ECAREME\\OmniStore\\CommandlineTool", "Inprocessing");
                        if ((strValue != string.Empty) && strValue != null)
                        {
                            // IndexOf of 0 means the value starts with "1", as "1" or "10" do; the
                            // downloaded result is then turned into 3, which the caller treats as
                            // a failure. Any other non-empty value, or no value at all, keeps 0.
                            if (strValue.IndexOf("1") == 0)
                            {
                                value = 3;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                return value;
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
                return 3;
            }
        }

        private void NavigateToSubPageUpdateSelfSuccess()
        {
            NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageUpdateSelfSuccess.xaml", UriKind.RelativeOrAbsolute));
        }

        private void NavigateToSubPageCheckNetwork()
        {
            // A flag of 3 makes Try Again on the network page reopen this page, so the self-update
            // runs again.
            Global.Global.TryAgainFlag = 3;
            NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageCheckNetwork.xaml", UriKind.RelativeOrAbsolute));
        }

        // struct
        public struct Args
        {
            public string ArgPath { get; set; }
            public string ArgName { get; set; }
        }

        // delegate
        private delegate void VoidVoidDelegate();
    }
}
