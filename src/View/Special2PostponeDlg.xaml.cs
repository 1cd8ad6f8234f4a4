/*
 * Offers to run the special update flow now or to be reminded later. Update now sets
 * SpecialFlowEvent and enables the main window again. On a first run it shows the privacy notice,
 * reusing App.PP or creating it; otherwise it shows the main window. It then clears
 * Action.Special2Dlg and closes. Postpone turns the selected delay into milliseconds for
 * Action.DelayShowSpecial2Dialog and hides this dialog and its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveUpdate.Utility;

namespace LiveUpdate.View
{
    /// <summary>
    /// Special2PostponeDlg.xaml 的互動邏輯
    /// </summary>
    public partial class Special2PostponeDlg : Window
    {
        public Special2PostponeDlg(Window wnd)
        {
            this.InitializeComponent();
            this.Title = "ALUSpecial2PostponeDlg";

            this.Owner = wnd;

            MUIString mui = (Application.Current as App).MUI;
            MsgDescription.Text = mui.GetString("ID_Special2_Description");
            MsgDelayLabel.Text = mui.GetString("ID_Remind_me_in");
            FirstItem.Text = mui.GetString("ID_10Min_Delay");
            SecondItem.Text = mui.GetString("ID_1hour_Delay");
            ThirdItem.Text = mui.GetString("ID_4hour_Delay");
            MsgActionBtn.Content = mui.GetString("ID_Update_Now");
            MsgPostponeBtn.Content = mui.GetString("ID_Postpone");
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
            (Application.Current as App).Action.SpecialFlowEvent.Set();
            (Application.Current as App).MainWnd.SelfEnabled(true);

            // On a first run the main window is enabled but left hidden, and only the privacy
            // notice appears. App.PP is reused while it exists, so only one notice window is open
            // at a time.
            if ((Application.Current as App).Setting.IsFirstRun)
            {
                if ((Application.Current as App).PP == null)
                {
                    (Application.Current as App).PP = new PPNotify();
                }
                (Application.Current as App).PP.Show();
            }
            else
            {
                (Application.Current as App).MainWnd.Show();
            }

            (Application.Current as App).Action.Special2Dlg = null;
            // Action.Special2Dlg is cleared before closing, so Action no longer refers to a closed
            // dialog.
            this.Close();
        }

        private void MsgPostponeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same millisecond values as PowerCtrlDlg: for example, index 1 gives 60*60*1000 =
            // 3,600,000. An unexpected index returns and the dialog stays open.
            double  delayTime = 0;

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

            (Application.Current as App).Action.DelayShowSpecial2Dialog(delayTime);
            // Both windows are hidden rather than closed, so they can be shown again once the
            // delay has passed.
            this.Owner.Hide();
            this.Hide();
        }
    }
}
