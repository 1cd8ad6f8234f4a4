/*
 * The final page, shown after every chosen item installed without error. On load it re-enables the
 * exit button that the install page disabled. Cancel shuts the application down, and the restart
 * button asks the shell to run shutdown for an immediate restart.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LiveUpdate.Resource.Global;
using System.Runtime.InteropServices;


namespace LiveUpdate
{
    /// <summary>
    /// SubPageInstallSuccess.xaml 的互動邏輯
    /// </summary>
    public partial class SubPageInstallSuccess : Page
    {
        public SubPageInstallSuccess()
        {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(SubPageInstallSuccess_Loaded);
        }

        /// <summary>
        /// Platform call into shell32's ShellExecute; its return code is not checked by the caller
        /// below, so a failed launch goes unnoticed.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int ShellExecute
            (IntPtr hwnd,
            System.Text.StringBuilder lpszOp,
            System.Text.StringBuilder lpszFile,
            System.Text.StringBuilder lpszParams,
            System.Text.StringBuilder lpszDir,
            int FsShowCmd);

        //有costomer決定何時再次檢查update還是退出程式點選CANCEL
        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        //重新開機
        private void ResetBtnClick(object sender, RoutedEventArgs e)
        {
            // Runs shutdown with "-r -t 0", which means restart after no delay; the final 0 is the
            // show command and hides the window.
            ShellExecute(IntPtr.Zero, new System.Text.StringBuilder("Open"), new System.Text.StringBuilder("shutdown"), new System.Text.StringBuilder("-r -t 0"), new System.Text.StringBuilder(""), 0);
        }

        private void SubPageInstallSuccess_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the exit button is re-enabled here; the setting button and history tab that the
            // install page disabled are left alone.
            if (Application.Current.Properties["ExitButton"] != null)
            {
                global::ObroDor.SYSAZA.Controls.ImageButton exit_btn = Application.Current.Properties["ExitButton"] as global::ObroDor.SYSAZA.Controls.ImageButton;
                exit_btn.IsEnabled = true;
            }
            else
            {
                Logger.WriteLog("Application.Current.Properties[ExitButton] == null");
            }
        }
    }
}
