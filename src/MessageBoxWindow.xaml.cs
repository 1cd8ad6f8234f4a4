/*
 * A modal yes/no prompt: the string constructor shows the text and blocks in ShowDialog until a
 * button closes the window, after which YesBtnFlag tells whether Yes was chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace LiveUpdate
{
    /// <summary>
    /// MessageBoxWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// Starts false, so any close other than Yes reads as No.
        /// </summary>
        private bool _YesBtnFlag = false;

        public bool YesBtnFlag
        {
            get { return this._YesBtnFlag; }
            set { _YesBtnFlag = value; }
        }

        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        public MessageBoxWindow(string PromptStr)
        {
            InitializeComponent();
            PromptText.Text = PromptStr;
            // ShowDialog blocks, so the constructor returns only after the window closes and the
            // caller can read YesBtnFlag immediately.
            this.ShowDialog();
        }
        #region Event Handlers
        /// <summary>
        /// X Button Handler 
        /// </summary>
        private void MessageBoxWindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this._YesBtnFlag = false;
            this.Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this._YesBtnFlag = true;
            this.Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this._YesBtnFlag = false;
            this.Close();
        }

        #endregion
    }
}
