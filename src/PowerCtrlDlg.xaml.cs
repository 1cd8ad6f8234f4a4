/*
 * Asks the user to shut down or reboot now, or to be reminded later, with texts picked by
 * PowerCtrlMode and a size scaled by DpiRate. Acting now saves the owner's running mode, enables
 * the shutdown privilege on the current token and calls ExitWindowsEx. Postponing passes the delay
 * and mode to App.DelayShowPowerDlg, then closes the owner through its CloseButton_Click and
 * closes this dialog. Both paths cast Owner to MainWindow, so the window passed to the constructor
 * must be one.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LiveUpdate.Interop;

namespace LiveUpdate
{
    /// <summary>
    /// Shutdown is 0 and Reboot is 1. The dialogs map Shutdown to ExitWindowsEx flag 1 and any
    /// other mode to 2.
    /// </summary>
    public enum PowerCtrlMode { Shutdown = 0, Reboot }

    /// <summary>
    /// PowerCtrlDlg.xaml 的交互逻辑
    /// </summary>
    public partial class PowerCtrlDlg : Window
    {
        private PowerCtrlMode ctrlMode;

        public PowerCtrlDlg(Window wnd, PowerCtrlMode mode)
        {
            InitializeComponent();

            //(*Width = 465;  *Height = 244) --> (Width = 465 * m_dpiRate;  Height = 244 * m_dpiRate) 
            this.Title = "ALUPowerCtrlDlg";
            // At DpiRate 1.25 this gives 581.25 by 305.
            this.Width = 465 * ((App)Application.Current).DpiRate;
            this.Height = 244 * ((App)Application.Current).DpiRate;

            ctrlMode = mode;
            this.Owner = wnd;

            MUI.MUIString mui = ((App)Application.Current).MUI;

            MsgDescription.Text = (ctrlMode == PowerCtrlMode.Shutdown) ? mui.GetString("ID_Shutdown_Description") : mui.GetString("ID_Reboot_Description");
            MsgDelayLabel.Text = mui.GetString("ID_Remind_me_in");
            FirstItem.Text = mui.GetString("ID_10Min_Delay");
            SecondItem.Text = mui.GetString("ID_1hour_Delay");
            ThirdItem.Text = mui.GetString("ID_4hour_Delay");

            MsgActionBtn.Content = (ctrlMode == PowerCtrlMode.Shutdown) ? mui.GetString("ID_Shutdown_now") : mui.GetString("ID_Reboot_now");
            MsgPostponeBtn.Content = mui.GetString("ID_Postpone");

            // Preselects the first item, the ten-minute delay.
            MsgDelayCombo.SelectedIndex = 0;

            int languageId = Win32Natives.GetUserDefaultUILanguage();
            //如果是日文UI, 把MsgActionBtn右移至中间
            if (languageId == 0x0411)
            {
                // These canvas values are fixed and are not scaled by DpiRate as the window size
                // is.
                Canvas.SetLeft(MsgActionBtn, 148);
                MsgActionBtn.Width = 138;
            }
        }

        void MsgCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        void MsgActionBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow ownerWnd = (MainWindow)this.Owner;
            // Runs before the power action, because ExitWindowsEx begins ending the session.
            ownerWnd.SaveRunningMode();
            // EWX_SHUTDOWN : EWX_REBOOT
            SystemPowerAction((ctrlMode == PowerCtrlMode.Shutdown) ? 1 : 2);

            Close();
        }

        void MsgPostponeBtn_Click(object sender, RoutedEventArgs e)
        {
            double delayMilliseconds = 0L;
            // Each case is computed in int and then widened to double. Index 0 gives 600,000 ms
            // (10 minutes), 1 gives 3,600,000 and 2 gives 14,400,000. Any other index, such as -1
            // with no selection, returns and leaves the dialog open with nothing scheduled.
            switch (MsgDelayCombo.SelectedIndex)
            {
                case 0:  //10Min
                    delayMilliseconds = 5 * 60 * 1000 * 2;
                    break;
                case 1:  //1Hour
                    delayMilliseconds = 60 * 60 * 1000;
                    break;
                case 2:  //4Hours
                    delayMilliseconds = 60 * 60 * 4 * 1000;
                    break;
                default:
                    return;
            }

            ((App)Application.Current).DelayShowPowerDlg(delayMilliseconds, ctrlMode);

            MainWindow ownerWnd = (MainWindow)this.Owner;

            //关闭主界面窗口
            ownerWnd.CloseButton_Click(null, null);

            Close();
        }

        /// <summary>
        /// ExitWindowsEx needs SeShutdownPrivilege enabled in the caller's token, so it is enabled
        /// first. The previous-state and return-length pointers are zero, so the old state is not
        /// kept.
        /// </summary>
        private void SystemPowerAction(int actionType)
        {
            IntPtr handle = WindowsIdentity.GetCurrent().Token;
            IntPtr hProc = IntPtr.Zero;
            IntPtr retLen = IntPtr.Zero;

            Win32Natives.LUID changedLuid = new Win32Natives.LUID();
            Win32Natives.LookupPrivilegeValue("", "SeShutdownPrivilege", ref changedLuid);
            Win32Natives.TOKEN_PRIVILEGES newState = new Win32Natives.TOKEN_PRIVILEGES();
            newState.PrivilegeCount = 1;
            newState.Luid = changedLuid;
            newState.Attributes = (uint)Win32Natives.AccessLevel.SE_PRIVILEGE_ENABLED;
            Win32Natives.AdjustTokenPrivileges(handle, false, ref newState, Marshal.SizeOf(newState), hProc, retLen);

            Win32Natives.ExitWindowsEx(actionType, 0);
        }
    }
}
