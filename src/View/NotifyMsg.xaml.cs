/*
 * A prompt window that takes the main window's place while it is open. On load it hides and
 * disables the main window, and either button enables the main window again before closing. Retry
 * hands control back to Action.CheckForegourndApp. Cancel asks Action to show the item-count
 * balloon and then sets SpecialFlowEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LiveUpdate.View
{
    /// <summary>
    /// NotifyMsg.xaml 的互動邏輯
    /// </summary>
    public partial class NotifyMsg : Window
    {

        MainWindow m_mainWndRef;

        public NotifyMsg(MainWindow mainWnd)
        {
            this.InitializeComponent();
            this.Title = "BRIVERIA LiveUpdate Notify Message Window";
            m_mainWndRef = mainWnd;
            NotifyContent.Text = (Application.Current as App).MUI.GetString("ID_Notify_Content");
            Tryagain.Content = (Application.Current as App).MUI.GetString("ID_Retry");
            Cancel.Content = (Application.Current as App).MUI.GetString("ID_Btn_Cancel");
        }

        private void NotifyMsg_Loaded(object sender, RoutedEventArgs e)
        {
            // Done in Loaded rather than in the constructor, so the main window is hidden only
            // once this prompt has loaded.
            m_mainWndRef.Hide();
            m_mainWndRef.SelfEnabled(false);
        }

        private void NotifyMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Tryagain_Click(object sender, RoutedEventArgs e)
        {
            // This only enables the main window again and does not show it; whether it reappears
            // is left to CheckForegourndApp.
            m_mainWndRef.SelfEnabled(true);
            (Application.Current as App).Action.CheckForegourndApp();
            base.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_mainWndRef.SelfEnabled(true);
            (Application.Current as App).Action.ShowItemCountBallon();
            (Application.Current as App).Action.SpecialFlowEvent.Set();
            base.Close();
        }
    }
}
