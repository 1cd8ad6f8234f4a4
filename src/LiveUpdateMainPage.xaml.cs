/*
 * Sets up the live-update main page. Once it has loaded, it swaps the main window background and
 * publishes two of its controls through Application.Current.Properties. It then loads one of two
 * subpages into its inner UpdateEventFrame, chosen by Global.TryAgainFlag. The tab control's
 * selection picks which prompt text from application resources is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using LiveUpdate.Resource.Global;

namespace LiveUpdate
{
    /// <summary>
    /// LiveUpdateMainPage.xaml 的交互逻辑
    /// </summary>
    public partial class LiveUpdateMainPage : Page
    {
        public LiveUpdateMainPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(LiveUpdateMainPage_Loaded);
        }

        private void LiveUpdateMainPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the main window is not a MainWindow, the as-cast yields null and the next
                // line throws; the catch below logs the message and no subpage is loaded.
                MainWindow MainPage = Application.Current.MainWindow as MainWindow;
                MainPage.MainWindowBackground.ImageSource = new BitmapImage(new Uri("pack://application:,,,/UIImageResource;Component/Images/live_bg1.png", UriKind.RelativeOrAbsolute));
                MainPage.MainWindowBackground.Rect = new Rect(0, 0, 987, 653);
                
                // Add the SettingButton and UpdateHistory object into application properties
                Application.Current.Properties["SettingButton"] = SettingButton;
                Application.Current.Properties["UpdateHistory"] = UpdateHistory;

                // A flag value of exactly 2 loads the check-update subpage into the inner frame;
                // every other value loads the update-event subpage.
                if (Global.TryAgainFlag == 2)
                {
                    //if No.2 check update fail, then retry check update again.
                    UpdateEventFrame.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageCheckUpdate.xaml"));
                }
                else
                {
                    UpdateEventFrame.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageUpdateEvent.xaml"));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message);
            }
        }

        private void UserSettingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This page's own NavigationService is used, so the settings page replaces this
                // whole page in its host frame rather than appearing inside UpdateEventFrame.
                this.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/SubPageUserSetting.xaml"));
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// When switch TabItem, corresponding prompt message will be displayed
        /// </summary>
        private void UpdateTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tc = sender as TabControl;
            // Tab index 1 gets the history prompt; any other index, including -1 when nothing is
            // selected, falls to the update-event prompt.
            if (tc.SelectedIndex == 1)
            {
                UpdatePromptText.Text = Application.Current.Resources["UpdateHistoryPromptKey"].ToString();
            }
            else
            {
                UpdatePromptText.Text = Application.Current.Resources["UpdateEventPromptKey"].ToString();
            }
        }
                
    }
}
