/*
 * The page shown when a connection or self-update attempt has failed. On load it puts the main
 * window's background image in place with a fixed rectangle and re-enables the shared Exit button
 * kept in Application.Current.Properties. Try Again goes back to a page chosen by
 * Global.Global.TryAgainFlag, which the failing page sets before coming here. The settings button
 * sends a Windows key chord through a keyboard simulation helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Global = LiveUpdate.Resource.Global;

namespace LiveUpdate
{
    public partial class SubPageCheckNetwork : Page
    {
        public SubPageCheckNetwork()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SubPageCheckNetwork_Loaded);
        }

        void SubPageCheckNetwork_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region 教正圖片控制項大小
                // The cast assumes the application's main window is a MainWindow; any other window
                // type throws, and the catch below logs it.
                MainWindow MainFrame = (MainWindow)Application.Current.MainWindow;
                MainFrame.MainWindowBackground.ImageSource = new BitmapImage(new Uri("pack://application:,,,/UIImageResource;Component/Images/live_bg2.png", UriKind.RelativeOrAbsolute));
                // The rectangle is fixed at 987 by 653 and does not follow the actual window size.
                MainFrame.MainWindowBackground.Rect = new System.Windows.Rect(0, 0, 987, 653);
                #endregion

                #region Exit按鈕啟用
                if (Application.Current.Properties["ExitButton"] != null)
                {
                    // If the stored object is not an ImageButton, the as cast gives null and
                    // setting IsEnabled throws, which the catch logs.
                    ObroDor.SYSAZA.Controls.ImageButton StopScanButton = Application.Current.Properties["ExitButton"] as ObroDor.SYSAZA.Controls.ImageButton;
                    StopScanButton.IsEnabled = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Global.Logger.WriteLog(ex.Message);
            }
        }

        private void TryAgainBtnClick(object sender, RoutedEventArgs e)
        {
            // SubPageCheckUpdateSelf sets the flag to 3, so its failures lead back to the
            // self-update page. A flag of 2 goes to the main page, and 1 or any other value goes
            // to the loading page.
            if (Global.Global.TryAgainFlag == 1)
            {
                NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageLoading.xaml", UriKind.RelativeOrAbsolute));
            }
            else if (Global.Global.TryAgainFlag == 2)
            {
                NavigationService.Navigate(new Uri("pack://application:,,,/XAML/LiveUpdateMainPage.xaml", UriKind.RelativeOrAbsolute));
            }
            else if (Global.Global.TryAgainFlag == 3)
            {
                NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageCheckUpdateSelf.xaml", UriKind.RelativeOrAbsolute));
            }
            else
            {
                NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageLoading.xaml", UriKind.RelativeOrAbsolute));
            }
        }

        private void GoToSettingBtnClick(object sender, RoutedEventArgs e)
        {
            Resource.Simulation.Keyboard.Press(Key.LWin);
            Resource.Simulation.Keyboard.Press(Key.I);
            Resource.Simulation.Keyboard.Release(Key.LWin);
            Resource.Simulation.Keyboard.Release(Key.I);
        }
    }
}
