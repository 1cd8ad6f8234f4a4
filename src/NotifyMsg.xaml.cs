/*
 * Shows a draggable, localized retry-or-cancel prompt sized by the app's DpiRate, and hides the
 * main window given to its constructor once loaded. Each button stores the choice in
 * App.RetryOrCancel, signals App.WaitNotifyResult and closes the prompt; nothing here shows the
 * main window again.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LiveUpdate.Interop;

namespace LiveUpdate
{
    /// <summary>
    /// NotifyMsg.xaml 的交互逻辑
    /// </summary>
    public partial class NotifyMsg : Window
    {
        private MainWindow m_mainWndRef;

        public NotifyMsg(MainWindow mainWnd)
        {
            InitializeComponent();

            m_mainWndRef = mainWnd;

            NotifyContent.Text = ((App)Application.Current).MUI.GetString("ID_Notify_Content");
            Tryagain.Content = ((App)Application.Current).MUI.GetString("ID_Retry");
            Cancel.Content = ((App)Application.Current).MUI.GetString("ID_Btn_Cancel");

            // The base size of 582 by 171 is multiplied by DpiRate; DpiRate 1.5 gives 873 by
            // 256.5.
            Width = 582 * ((App)Application.Current).DpiRate;
            Height = 171 * ((App)Application.Current).DpiRate;
        }

        void NotifyMsg_Loaded(object sender, RoutedEventArgs e)
        {
            m_mainWndRef.Hide();
        }

        void NotifyMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // check guards it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Retry stores true. The flag is written before the signal, so a thread woken by the
        /// signal reads the new value.
        /// </summary>
        void Tryagain_Click(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).RetryOrCancel = true;
            ((App)Application.Current).WaitNotifyResult.Set();
            Close();
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).RetryOrCancel = false;
            ((App)Application.Current).WaitNotifyResult.Set();
            Close();
        }
    }
}
