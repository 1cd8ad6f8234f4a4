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
    public partial class ErrorMsg : Window
    {
        //Reference of the main window.
        private MainWindow m_mainWndRef;

        //Content of the error message.
        private string m_errorContent;

        /// <summary>
        /// Constructor of ErrorMsg.
        /// </summary>
        public ErrorMsg(MainWindow mainWnd, string errorContent)
        {
            InitializeComponent();

            // The button label comes from the localized string table.
            MsgComfirm.Content = ((App)Application.Current).MUI.GetString("ID_Btn_OK");

            m_mainWndRef = mainWnd;
            m_errorContent = errorContent;
            // The size scales with DpiRate. For example, a DpiRate of 1.5 gives 873 by 256.5.
            this.Width = 582*((App)Application.Current).DpiRate;
            this.Height = 171 * ((App)Application.Current).DpiRate;
        }

        /// <summary>
        /// The start up function of this window.
        /// </summary>
        private void ErrorMsg_Loaded(object sender, RoutedEventArgs e)
        {
            //Adjust the position of this window.
            Left = m_mainWndRef.Left + (m_mainWndRef.Width - this.Width) / 2;
            // The dialog is centred on the main window using the Width and Height set in the
            // constructor. For example, a main window 800 wide at Left 100 with a 582-wide dialog
            // gives Left 209. A dialog larger than the main window gets a negative offset and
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
