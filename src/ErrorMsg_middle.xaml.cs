using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LiveUpdate
{
    /// <summary>
    /// ErrorMsg.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorMsg_middle : Window
    {
        //Reference of the main window.
        private MainWindow_middle m_mainWndRef;

        //Content of the error message.
        private string m_errorContent;

        /// <summary>
        /// Constructor of ErrorMsg.
        /// </summary>
        public ErrorMsg_middle(MainWindow_middle mainWnd, string errorContent)
        {
            InitializeComponent();

            // The button label comes from the localized string table.
            MsgComfirm.Content = ((App)Application.Current).MUI.GetString("ID_Btn_OK");

            m_mainWndRef = mainWnd;
            m_errorContent = errorContent;
            // These sizes are 0.9 of the ErrorMsg_large sizes (1455 × 0.9 = 1309.5, 428 × 0.9 =
            // 385.2), scaled by DpiRate.
            this.Width = 1309.5 * ((App)Application.Current).DpiRate;
            this.Height = 385.2 * ((App)Application.Current).DpiRate;
        }

        /// <summary>
        /// The start up function of this window.
        /// </summary>
        private void ErrorMsg_Loaded(object sender, RoutedEventArgs e)
        {
            //Adjust the position of this window.
            Left = m_mainWndRef.Left + (m_mainWndRef.Width - this.Width) / 2;
            // The dialog is centred on the main window using the Width and Height set in the
            // constructor. A dialog larger than the main window gets a negative offset and
            // overhangs it.
            Top = m_mainWndRef.Top + (m_mainWndRef.Height - this.Height) / 2;

            //Set message content.
            ErrorContent.Text = m_errorContent;
        }

        /// <summary>
        /// Function of confirm button, used to close ErrorMsg window and call recovery main window to the origin state.
        /// </summary>
        private void MsgComfirm_Click(object sender, RoutedEventArgs e)
        {
            //Recovery main window.
            m_mainWndRef.RecoveryFromErrorMessage();

            // The main window is restored before this dialog closes.
            Close();
        }

        /// <summary>
        /// Function of dragging ErrorMsg window.
        /// </summary>
        private void ErrorMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while it is
            // pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
