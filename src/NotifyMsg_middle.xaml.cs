/*
 * Shows a draggable, localized retry-or-cancel prompt with its own base size scaled by DpiRate,
 * and hides the main window passed in once loaded. Retry stores true and Cancel stores false in
 * App.RetryOrCancel. Each then signals App.WaitNotifyResult and closes the prompt, and the main
 * window stays hidden.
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
    public partial class NotifyMsg_middle : Window
    {
        private MainWindow_middle m_mainWndRef;

        public NotifyMsg_middle(MainWindow_middle mainWnd)
        {
            InitializeComponent();

            m_mainWndRef = mainWnd;

            NotifyContent.Text = ((App)Application.Current).MUI.GetString("ID_Notify_Content");
            Tryagain.Content = ((App)Application.Current).MUI.GetString("ID_Retry");
            Cancel.Content = ((App)Application.Current).MUI.GetString("ID_Btn_Cancel");

            // The base size of 1636.88 by 481.5 is multiplied by DpiRate; DpiRate 1.5 gives
            // 2455.32 by 722.25.
            Width = 1636.88 * ((App)Application.Current).DpiRate;
            Height = 481.5 * ((App)Application.Current).DpiRate;
        }

        void NotifyMsg_Loaded(object sender, RoutedEventArgs e)
        {
            m_mainWndRef.Hide();
        }

        void NotifyMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// The flag is set before the signal, so a thread released by WaitNotifyResult reads the
        /// current choice.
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
