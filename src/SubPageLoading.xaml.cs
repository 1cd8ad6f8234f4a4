/*
 * Loads the list of available updates when the wizard starts and chooses the next page. On load,
 * it starts a background thread that checks the network, fetches the update list and publishes it
 * in Application.Current.Properties["UpdateList"], where the update-selection page reads it. The
 * thread then looks for the highest version among entries named LiveUpdate. If one is found, it
 * sets Global.LiveUpdateNewVersion and goes to the user-setting page; otherwise it goes to the
 * main page. A network failure, a failed socket connection or any exception sends it to the
 * check-network page. All navigation goes back through the dispatcher to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using LiveUpdate.Resource.Manipulation;
using System.Threading;
using LiveUpdate.Resource.DataStructures;
using LiveUpdate.Resource.Global;

namespace LiveUpdate
{
    /// <summary>
    /// SubPageLoading.xaml 的互動邏輯
    /// </summary>
    //取得更新清單 並顯示出來
    public partial class SubPageLoading : Page
    {
        /// <summary>
        /// Filled by the worker thread and then stored in the application properties for later
        /// pages.
        /// </summary>
        List<UpdateItemInfo> UpdateList = new List<UpdateItemInfo>();

        private delegate void VoidVoidDelegate();

        public SubPageLoading()
        {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(SubPageLoading_Loaded);
        }

        private void SubPageLoading_Loaded(object sender, RoutedEventArgs e)
        {
            // Cancel is disabled while loading; the worker thread is kept on the App object as
            // LoadingAsyncThread.
            CancelButton.IsEnabled = false;
            (System.Windows.Application.Current as App).LoadingAsyncThread = new System.Threading.Thread(this.WaitAndLoad);
            (System.Windows.Application.Current as App).LoadingAsyncThread.Start();
        }

        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("pack://application:,,,/XAML/LiveUpdateMainPage.xaml"));
        }

        //线程函数，列出需要更新的项目，并填充列表
        private void WaitAndLoad()
        {
            ConnectServer pConnect = new ConnectServer();
            ManageUpdate pManageUpdate = new ManageUpdate();

            Version LiveUpdateVersion = new Version("0.0.0.0");
            try
            {
                bool isNetworkOK = pConnect.GetNetworkStatus();
                if (isNetworkOK)
                {
                    //必需先平台后面軟體BIOS 否則決定是否有新的LiveUpdate出現會出問題
                    UpdateList = pManageUpdate.GetUpdateList();
                    // A failed socket connection during GetUpdateList sends the user to the
                    // check-network page, and the list is not stored.
                    if (!Global.SOCKETCONNETFlag)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
                        return;
                    }
                    // This publishes the list that SubPageUpdateEvent reads in its constructor.
                    Application.Current.Properties["UpdateList"] = UpdateList;                    

                    for (int i = 0; i < UpdateList.Count; i++)
                    {
                            // Name comparison ignores letter case, so "LiveUpdate" and
                            // "LIVEUPDATE" both match.
                            if (UpdateList[i].m_Name.ToUpper() == "LIVEUPDATE")
                            {
                                Version _version = new Version(UpdateList[i].m_Version);
                                //修改為抓取最大的版本號提示升級，原來是只要有一個大就提示升級
                                if (LiveUpdateVersion < _version)
                                {
                                    LiveUpdateVersion = _version;
                                }
                            }
                    }

                    if (LiveUpdateVersion != new Version("0.0.0.0"))
                    {
                        Global.LiveUpdateNewVersion = true;
                    }
                    else
                    {
                        Global.LiveUpdateNewVersion = false;
                    }

                    if (Global.LiveUpdateNewVersion)
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageUserSetting));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToLiveUpdateMainPage));
                    }

                }
                else
                {
                    //C# need a delegata function to update UI
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad version string, is logged and handled the same way
                // as a network failure.
                Logger.WriteLog(ex.Message);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new VoidVoidDelegate(NavigateToSubPageCheckNetwork));
            }
        }

        //跳轉到"Check Network"窗口
        private void NavigateToSubPageCheckNetwork()
        {
            // Marks the loading step as the one to retry, unlike the install page, which sets
            // checkupdate_tryagain.
            Global.TryAgainFlag = TryAgainType.loading_tryagain;
            NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageCheckNetwork.xaml"));
        }

        //跳轉到軟件與BIOS更新界面
        private void NavigateToLiveUpdateMainPage()
        {
            NavigationService.Navigate(new Uri("pack://application:,,,/XAML/LiveUpdateMainPage.xaml"));
        }

        //跳转到“安装使用者设定信息”窗口
        private void NavigateToSubPageUserSetting()
        {
            NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageUserSetting.xaml"));
        }
    }
}
