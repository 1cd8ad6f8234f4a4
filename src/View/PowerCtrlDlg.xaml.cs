/*
 * Asks the user to restart or shut down now, or to be reminded later, with the message chosen by
 * PowerCtrlMode. For Reboot and Shutdown, the action button clears Action.PowerDlg, runs the
 * system power action through SystemHelp and closes the dialog. For Shutdown2 it instead locks the
 * dialog into a busy state and starts the BIOS/UEFI update through Action. Postponing passes a
 * delay in milliseconds and the mode to Action.Postpone, then hides this dialog and its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveUpdate.Interop;
using LiveUpdate.Utility;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace LiveUpdate.View
{
    /// <summary>
    /// PowerCtrlDlg.xaml 的互動邏輯
    /// </summary>
    public partial class PowerCtrlDlg : Window
    {
        PowerCtrlMode   m_ctrlMode;

        public PowerCtrlDlg(Window wnd, PowerCtrlMode mode)
        {
            this.InitializeComponent();
            this.Title = "ALUPowerCtrlDlg";

            m_ctrlMode = mode;
            this.Owner = wnd;

            MUIString mui = (Application.Current as App).MUI;
            switch (m_ctrlMode)
            {
                case PowerCtrlMode.Reboot:
                    MsgDescription.Text = mui.GetString("ID_Reboot_Description");
                    break;
                case PowerCtrlMode.Shutdown:
                    MsgDescription.Text = mui.GetString("ID_Shutdown_Description");
                    break;
                case PowerCtrlMode.Shutdown2:
                    MsgDescription.Text = mui.GetString("ID_Shutdown2_Description");
                    break;
            }
            MsgDelayLabel.Text = mui.GetString("ID_Remind_me_in");
            FirstItem.Text = mui.GetString("ID_10Min_Delay");
            SecondItem.Text = mui.GetString("ID_1hour_Delay");
            ThirdItem.Text = mui.GetString("ID_4hour_Delay");
            // Only Shutdown gets the shutdown label; Reboot and Shutdown2 both show the reboot
            // label.
            MsgActionBtn.Content = m_ctrlMode == PowerCtrlMode.Shutdown ? mui.GetString("ID_Shutdown_now") : mui.GetString("ID_Reboot_now");
            MsgPostponeBtn.Content = mui.GetString("ID_Postpone");

            // For the UI language the inline comment marks, the action button moves right by 32
            // and grows wider by 32: 160+32=192 and 143+32=175.
            if (Win32Natives.GetUserDefaultUILanguage().Equals(1042))   //korean
            {
                Canvas.SetLeft(MsgActionBtn, 192);  //160+32
                MsgActionBtn.Width = 175;           //143+32
            }
            // Preselects the first entry, so postponing without choosing uses the 10-minute delay.
            MsgDelayCombo.SelectedIndex = 0;
        }

        private void MsgCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void MsgActionBtn_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open here with both buttons disabled and the delay picker swapped
            // for the loading animation, so nothing can be pressed twice while the update starts.
            if (m_ctrlMode == PowerCtrlMode.Shutdown2)
            {
                MsgActionBtn.IsEnabled = false;
                MsgPostponeBtn.IsEnabled = false;
                MsgDelayLabel.Visibility = Visibility.Hidden;
                MsgDelayCombo.Visibility = Visibility.Hidden;
                LoadingAnimation.Visibility = Visibility.Visible;
                (Application.Current as App).Action.StartUpdateBIOSUEFI();
            }
            else
            {
                (Application.Current as App).Action.PowerDlg = null;
                // Reboot maps to Restart and Shutdown to Shutdown_NosleepRestart. Action.PowerDlg
                // is cleared first, so Action drops its reference before the dialog closes.
                SystemHelp.SystemPowerAction(m_ctrlMode == PowerCtrlMode.Reboot ? (int)SystemHelp.AtCtrl.Restart : (int)SystemHelp.AtCtrl.Shutdown_NosleepRestart);
                this.Close();
            }
        }

        private void MsgPostponeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The delays are in milliseconds: 10*60*1000 = 600,000, 60*60*1000 = 3,600,000 and
            // 4*60*60*1000 = 14,400,000, all well within int range before conversion to double.
            // Any other index, such as -1 when nothing is selected, returns without postponing and
            // leaves the dialog up.
            double       delayTime = 0;

            switch (MsgDelayCombo.SelectedIndex)
            {
                case 0:     //10 mins
                    delayTime = 10 * 60 * 1000;
                    break;
                case 1:     //1 hour
                    delayTime = 60 * 60 * 1000;
                    break;
                case 2:     //4 hour
                    delayTime = 4 * 60 * 60 * 1000;
                    break;
                default:
                    return;
            }

            (Application.Current as App).Action.Postpone(delayTime, m_ctrlMode);
            // Hiding rather than closing keeps this dialog and its owner alive, so both can be
            // shown again.
            this.Owner.Hide();
            this.Hide();
        }
    }
}
