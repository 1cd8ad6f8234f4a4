/*
 * Puts the application's icon in the Windows notification area once the tray exists, and keeps it
 * in step with the update state. Create waits for the tray handle, then builds the icon, its
 * context menu and the tooltip counts, and starts a repeating timer whose ticks swap the icon
 * image to match Action.State. Each Show...Ballon method records which balloon it raised in
 * m_balloonType, and the balloon click and close handlers branch on that field. Pause, Resume and
 * ChangeTimerInterval steer the timer, and Close releases the timer and then the icon.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Timers;
using Application = System.Windows.Application;

using LiveUpdate.Interop;

namespace LiveUpdate.View
{
    public class TrayNotifier
    {
        // 在主进程启动之后，就会启动系统托盘的相关初始化工作。
        public bool Create()
        {
            const int maxWaitTime = 3600; // tray icon wait at most 3600 seconds
            int i = 0;
            // Runs at most 3601 times with i from 0 to 3600, sleeping one second after each miss,
            // so the calling thread can block for about an hour; a handle found at i = 3600 still
            // counts as success.
            for (; i <= maxWaitTime; i++)
            {
                if (LiveUpdate.Utility.SystemHelp.GetSystemTrayHandle() != System.IntPtr.Zero)
                {
                    break;
                }

                System.Threading.Thread.Sleep(1000); // wait for 1 seconds and try to get the handle again.
            } // end of for

            /// 如果没有获取到托盘句柄，则创建托盘失败。
            if (i > maxWaitTime)
            {
                // i only passes maxWaitTime when every attempt missed, so nothing has been created
                // or subscribed yet and no cleanup is needed.
                return false;
            }

            m_trayIcon = new NotifyIcon();

            m_trayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(TrayIcon_MouseClick);

            // Every call builds a new Icon from the packed resource; the timer handler does the
            // same and disposes the previous one.
            Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resource/idle.ico")).Stream;

            m_trayIcon.Icon = new Icon(iconStream);

            m_trayIcon.Visible = true;

            BuildContextMenu();

            // The tooltip starts from the counts returned here, so it shows numbers before any
            // later SetTextTip call.
            LiveUpdate.Model.UpgradableItemCollection col = ((App)Application.Current).Action.GetUpgradableItems(true);

            SetTextTip(col.CriticalCount, col.RecommendCount);

            m_trayIcon.BalloonTipClicked += new EventHandler(TrayIcon_BalloonTipClicked);

            m_trayIcon.BalloonTipClosed += new EventHandler(TrayIcon_BalloonTipClosed);

            // The interval is in milliseconds: ticks come every second while an update is running
            // and every ten seconds otherwise, and ChangeTimerInterval can change this later.
            if (LiveUpdate.Interop.UpdateWrapper.IsUpdating())
            {
                m_checkIconTimer = new System.Timers.Timer(1 * 1000.0);
            }
            else
            {
                m_checkIconTimer = new System.Timers.Timer(10 * 1000.0);
            }

            m_checkIconTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckIconTimer_Elapsed);
            // AutoReset keeps Elapsed firing each interval until Stop or Close.
            m_checkIconTimer.AutoReset = true;
            m_checkIconTimer.Enabled = true;

            return true;
        }

        public void Close()
        {
            if(m_checkIconTimer != null)
            {
                // The timer goes first so that no tick replaces the icon after it is disposed
                // below.
                m_checkIconTimer.Close();
                m_checkIconTimer.Dispose();
                m_checkIconTimer = null;
            }    

            if (m_trayIcon != null)
            {
                // A new delegate unsubscribes correctly because delegate equality compares the
                // target object and the method.
                m_trayIcon.BalloonTipClicked -= new EventHandler(TrayIcon_BalloonTipClicked);

                m_trayIcon.BalloonTipClosed -= new EventHandler(TrayIcon_BalloonTipClosed);

                // icon disappears after dispose.
                m_trayIcon.Visible = false;

                m_trayIcon.Dispose();

                // After this the null checks in the other methods skip their work until Create
                // runs again.
                m_trayIcon = null;
            }
        }

        public void ChangeTimerInterval(int interval)
        {
            if (m_checkIconTimer != null)
            {
                // Timer.Interval is in milliseconds and must be greater than zero; with no timer,
                // for example before Create or after Close, the call does nothing.
                m_checkIconTimer.Interval = interval;
            }
        }

        /// <summary>
        /// 当用户进入应用程序进行操作时（比如右键菜单），暂时停止改变托盘图标，以防止右键菜单在显示的过程中 Update.exe 在
        /// 显示【正在扫描】状态，这时会自动关闭菜单，带来很不好的用户体验。
        /// </summary>
        public void PauseIconTimer()
        {
            if (m_checkIconTimer != null)
            {
                m_checkIconTimer.Stop();
            }
        }

        /// <summary>
        /// 90秒后再允许检测品启动更新程序的线程（通过改变托盘图标的定时器来控制）
        /// </summary>
        public void ResumeIconTimer()
        {
            LiveUpdate.Utility.SystemHelp.SetTimeOut(90000.0, () => 
            {
                // The check runs when the delayed callback fires, so a Close during the wait
                // leaves the field null and the timer is not restarted.
                if (m_checkIconTimer != null)
                {
                    m_checkIconTimer.Start();
                }
            });
        }

        public void SetTextTip(int criticalCount, int recommendCount)
        {
            if (m_trayIcon != null)
            {
                var MUIString = ((App)Application.Current).MUI;

                var text = MUIString.GetString("ID_Window_Title") + "\r\n" +
                    MUIString.GetString("ID_Critical_Update") + string.Format("({0})", criticalCount) + "/" + 
                    MUIString.GetString("ID_Recommended_Update") + string.Format("({0})", recommendCount);

                // NotifyIcon limits tooltip text length, so when the full line reaches 64
                // characters only the window title is kept. For example, the title plus "\r\n"
                // plus a critical label with "(3)" and a recommended label with "(12)" totalling
                // 70 characters is shown as the title alone.
                if (text.Length >= 64)
                {
                    text = MUIString.GetString("ID_Window_Title");
                }

                m_trayIcon.Text = text;
            }
        }

        public void ShowItemCountBallon(int criticalCount, int recommendCount)
        {
            if (m_trayIcon != null)
            {
                var MUIString = ((App)Application.Current).MUI;

                // The type is set before the balloon is shown so that the click and close
                // handlers, which read it later, act on this balloon.
                m_balloonType = BalloonType.ItemCount;

                string tipText = MUIString.GetString("ID_Critical_Update") + string.Format("({0})", criticalCount) + "/" +
                    MUIString.GetString("ID_Recommended_Update") + string.Format("({0})", recommendCount);

                // The timeout argument is in milliseconds.
                m_trayIcon.ShowBalloonTip(20, MUIString.GetString("ID_Window_Title"), tipText, ToolTipIcon.None);
            }
        }

        public void ShowUpdateCompleteBallon()
        {
            if (m_trayIcon != null)
            {
                var MUIString = ((App)Application.Current).MUI;

                m_balloonType = BalloonType.UpdateCompleted;

                string title = MUIString.GetString("ID_Window_Title") + " " + MUIString.GetString("ID_Msg_Program_Installed");

                string tipText = MUIString.GetString("ID_Msg_See_New") + " " + MUIString.GetString("ID_Msg_Here");

                m_trayIcon.ShowBalloonTip(20, title, tipText, ToolTipIcon.None);
            }
        }

        public void ShowUpdateTriggerBallon()
        {
            if (m_trayIcon != null)
            {
                var MUIString = ((App)Application.Current).MUI;

                m_balloonType = BalloonType.UpdateTrigger;

                // Closing this balloon continues the flow in TrayIcon_BalloonTipClosed.
                m_trayIcon.ShowBalloonTip(5000, MUIString.GetString("ID_Balloon_Title"), MUIString.GetString("ID_Balloon_Content"), ToolTipIcon.Info);
            }
        }

        private void TrayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Right clicks need no code here because NotifyIcon opens the assigned
            // ContextMenuStrip by itself.
            if (e.Button == MouseButtons.Left)
            {
                // A hidden window is shown and returned to Normal state so that it is not left
                // minimized. A window that is already visible keeps its state.
                if (((App)Application.Current).MainWnd.Visibility != Visibility.Visible)
                {
                    ((App)Application.Current).MainWnd.Show();
                    ((App)Application.Current).MainWnd.WindowState = WindowState.Normal;
                }

                ((App)Application.Current).Action.TryResumePowerDialog();
                ((App)Application.Current).Action.TryResumeSpecial2Dialog();
            }
        }

        private void TrayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // BalloonType.None, the field's default before any balloon is shown, matches no case,
            // so a click then does nothing.
            switch (m_balloonType)
            {
                case BalloonType.ItemCount:
                    {
                        ((App)Application.Current).MainWnd.Show();

                        ((App)Application.Current).MainWnd.GoToItemListPage();
                    }
                    break;

                case BalloonType.UpdateCompleted:
                    {
                        ((App)Application.Current).MainWnd.Show();
                    }
                    break;

                case BalloonType.UpdateTrigger:
                    {
                        ((App)Application.Current).Action.CheckForegourndApp();
                    }
                    break;
            } // end of switch
        }

        private void TrayIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            // Only the UpdateTrigger balloon continues a flow when it closes. Action is asked for
            // the item-count balloon, and SpecialFlowEvent is signalled. If that request reaches
            // ShowItemCountBallon here, m_balloonType becomes ItemCount, so closing the next
            // balloon does not come back into this branch.
            if (m_balloonType == BalloonType.UpdateTrigger)
            {
                ((App)Application.Current).Action.ShowItemCountBallon();

                ((App)Application.Current).Action.SpecialFlowEvent.Set();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread. The
        /// icon is replaced every tick, even when the state has not changed, so at the 1-second
        /// interval a new Icon is built each second; the one it replaces is disposed.
        /// </summary>
        private void CheckIconTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LiveUpdate.Utility.ProcessState state = ((App)Application.Current).Action.State;
            // The current icon is captured before the switch so that it can be disposed only after
            // the new one has been assigned.
            Icon previousIcon = m_trayIcon.Icon;

            switch (state)
            {
                case LiveUpdate.Utility.ProcessState.Busy_In_Updating:
                    {
                        Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resource/busy_in_updating.ico")).Stream;
                        m_trayIcon.Icon = new Icon(iconStream);
                    }
                    break;

                case LiveUpdate.Utility.ProcessState.New_Program_For_Update:
                    {
                        Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resource/new_program_for_update.ico")).Stream;
                        m_trayIcon.Icon = new Icon(iconStream);
                    }
                    break;

                // Every state other than the two above shows the idle icon, the same one Create
                // starts with.
                default:
                    {
                        Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resource/idle.ico")).Stream;
                        m_trayIcon.Icon = new Icon(iconStream);
                    }
                    break;
            }
            previousIcon.Dispose();
        }

        /// <summary>
        /// Called from Create after m_trayIcon is assigned, so the null check passes there.
        /// </summary>
        private void BuildContextMenu()
        {
            if (m_trayIcon != null)
            {
                var MUIString = ((App)Application.Current).MUI;

                ToolStripMenuItem updateItem = new ToolStripMenuItem(MUIString.GetString("ID_Menu_Update"));
                ToolStripMenuItem aboutItem = new ToolStripMenuItem(MUIString.GetString("ID_Menu_About"));
                ToolStripMenuItem exitItem = new ToolStripMenuItem(MUIString.GetString("ID_Menu_Exit"));

                updateItem.Click += new EventHandler(UpdateItem_Click);
                aboutItem.Click += new EventHandler(AboutItem_Click);
                exitItem.Click += new EventHandler(ExitItem_Click);

                ContextMenuStrip menu = new ContextMenuStrip();

                // The menu order is Update, About, Exit.
                menu.Items.AddRange(new ToolStripItem[]{updateItem, aboutItem, exitItem});

                m_trayIcon.ContextMenuStrip = menu;
            }
        }

        /// <summary>
        /// Unlike a left click on the icon, this shows the window without setting its WindowState.
        /// </summary>
        private void UpdateItem_Click(object sender, EventArgs e)
        {
            ((App)Application.Current).MainWnd.Show();

            ((App)Application.Current).Action.TryResumePowerDialog();
            ((App)Application.Current).Action.TryResumeSpecial2Dialog();
        }

        private void AboutItem_Click(object sender, EventArgs e)
        {
            // The main window is passed to the constructor, and Show opens the About window
            // without blocking the menu click.
            AboutWindow window = new AboutWindow(((App)Application.Current).MainWnd);

            window.Show();
        }

        private void ExitItem_Click(object sender, EventArgs e)
        {
            ((App)Application.Current).QuitProcess();
        }

        /// <summary>
        /// Null before Create succeeds and after Close. The public methods check it before use.
        /// </summary>
        private NotifyIcon m_trayIcon;
        /// <summary>
        /// Created with a 1 s or 10 s interval depending on IsUpdating when Create runs. Its
        /// Elapsed handler updates the tray icon image.
        /// </summary>
        private System.Timers.Timer m_checkIconTimer;

        private enum BalloonType
        {
            None,
            ItemCount,
            UpdateTrigger,
            UpdateCompleted,
        }
        /// <summary>
        /// Holds the type of the most recent balloon only, since each Show...Ballon method
        /// overwrites it. The click and close handlers read it to decide what to do.
        /// </summary>
        private BalloonType m_balloonType;
    }
}
