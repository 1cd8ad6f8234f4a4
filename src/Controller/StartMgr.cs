using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;


using LiveUpdate.View;
using LiveUpdate.Utility;
using LiveUpdate.Interop;

namespace LiveUpdate.Controller
{
    /// <summary>
    /// Runs the startup sequence: support check, single-instance hand-off, scheduling, window
    /// creation, and then the work chosen by the flags.
    /// </summary>
    public class StartMgr
    {
        public bool RunningMode { get; set; }
        public bool AutoCheck { get; set; }
        public bool AutoUpdate { get; set; }
        public bool HideMainUI { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public StartMgr()
        {
            RunningMode = true;
            AutoCheck = false;
            AutoUpdate = false;
        }

        /// <summary>
        /// Start process
        /// </summary>
        public void Startup()
        {
            // ---------------------------------------------------------------
            // 1.  Initialize
            //     Prepare all resouse and object those will be used.
             int nLanguageCode = Win32Natives.GetUserDefaultUILanguage();
            ((App)App.Current).MUI = new Utility.MUIString("Lang.ini", nLanguageCode);

            // ---------------------------------------------------------------
            // 2.  Check support
            //     Check the machine is support LU or not.
            uint len = 256;
            // The support query is given a 256-character buffer of NULs along with its length. If
            // the machine is unsupported, a message is shown and the process quits before any
            // window or mutex exists.
            if (UpdateWrapper.IsSupported(new String('\0', (int)len), len) == false) {
                String ini_title = ((App)(App.Current)).MUI.GetString("ID_Window_Title");
                MessageBox.Show(((App)(App.Current)).MUI.GetString("ID_ERROR_NOTSUPPORT"), ini_title);
                ((App)App.Current).QuitProcess();
                return;
            }

            // ---------------------------------------------------------------
            // 4.  Check process has been run and finish
            //
            if (CheckSingleInstance())
            {
                // Important
                //    need to find HiddenWindow.
                IntPtr hWnd = Win32Natives.FindWindow(null, @"LiveUpdateMainWindow");
                // Another instance is already running. The request is forwarded to its hidden
                // window as a private message (1624 for update, 1524 for check), and update takes
                // priority over check.
                if (AutoUpdate){
                    Win32Natives.PostMessage(hWnd, 1624, new IntPtr(1), IntPtr.Zero);
                }
                else if (AutoCheck){
                    Win32Natives.PostMessage(hWnd, 1524, new IntPtr(1), IntPtr.Zero);
                }
                // Called before quitting so that this exiting copy does not act on shared update
                // state.
                UpdateWrapper.DoNothingWhenExiting();
                ((App)App.Current).QuitProcess();
                return;
            }

            // ---------------------------------------------------------------
            // 5.  Prepare environment
            //     Set task for auto start
            SystemHelp.SetTaskSchedule();

            // ---------------------------------------------------------------
            // 6.  Preparation for the first launch, to prevent that the object is not created successfully when the program show first Dialog
            //

            MainWindow objMainWindow = new MainWindow();
            ((App)App.Current).MainWnd = objMainWindow;
            // Both windows are created before any dialog is shown so that the App references are
            // set when the first dialog runs.
            PPNotify objPK = new PPNotify();
            ((App)App.Current).PP = objPK;
            // ---------------------------------------------------------------
            // 7.  First Run, pop PK.
            //
            if (((App)App.Current).Setting.IsFirstRun && !AutoUpdate)
            {
                // ShowDialog would block startup, so the non-modal Show is used when the main UI
                // is to stay hidden.
                if (HideMainUI)
                {
                    objPK.Show();
                }
                else
                {
                    objPK.ShowDialog();
                }
            }
            // ---------------------------------------------------------------
            // 11. Finish
            //     Hide and show main window
            //     Check parameter, need to do something
            //
            objMainWindow.ShowInTaskbar = false;
            // The window is always shown once, even when it is hidden right away, which presumably
            // lets its load logic run. ShowInTaskbar is turned off around this so no taskbar
            // button flashes.
            objMainWindow.Show();
            if (UpdateWrapper.IsMetroMode() || ((AutoCheck || AutoUpdate) && !UpdateWrapper.IsUpdating()) || HideMainUI)
            {
                objMainWindow.Hide();
            }
            objMainWindow.ShowInTaskbar = true;

            // A second start sets this event in its CheckSingleInstance to show this main window.
            m_showEvent = Win32Natives.CreateEvent(IntPtr.Zero, false, false, "BRIVERIALiveUpdateShowEvent");
            Thread showThread = new Thread(WaitShowEventThreadProc);
            showThread.IsBackground = true;
            showThread.Start();
        }

        private IntPtr m_showEvent;

        /// <summary>
        /// The event resets itself, so each SetEvent of another process shows the window once.
        /// </summary>
        private void WaitShowEventThreadProc()
        {
            while (Win32Natives.WaitForSingleObject(m_showEvent, -1) == Win32Natives.WAIT_OBJECT_0)
            {
                ((App)App.Current).MainWnd.Dispatcher.BeginInvoke(new Action(BringMainWindowToFront));
            }
        }

        /// <summary>
        /// Windows lets only the foreground thread move another window to the front, so this
        /// thread shares its input state while it does. A postponed power or Special2 dialog,
        /// which keeps the main window disabled, is shown again as on the other show paths.
        /// </summary>
        private void BringMainWindowToFront()
        {
            MainWindow mainWnd = ((App)App.Current).MainWnd;
            mainWnd.Show();
            mainWnd.WindowState = WindowState.Normal;
            IntPtr hWnd = new WindowInteropHelper(mainWnd).Handle;

            int processId;
            int foregroundThread = Win32Natives.GetWindowThreadProcessId(Win32Natives.GetForegroundWindow(), out processId);
            int currentThread = Win32Natives.GetCurrentThreadId();
            Win32Natives.AttachThreadInput(currentThread, foregroundThread, true);
            Win32Natives.ShowWindow(hWnd, Win32Natives.SW_SHOW);
            Win32Natives.SetForegroundWindow(hWnd);
            Win32Natives.AttachThreadInput(currentThread, foregroundThread, false);
            ((App)App.Current).Action.TryResumePowerDialog();
            ((App)App.Current).Action.TryResumeSpecial2Dialog();
        }

        /// <summary>
        /// This function will be called after main window loaded.
        /// Because of some process need main window object instance to continue.
        /// ex. show tray icon, auto install item after update...
        /// </summary>
        public void AfterMainWindowLoaded()
        {
            ((App)App.Current).TrayIcon = new TrayNotifier();
            ((App)App.Current).TrayIcon.Create();

            #region Auto run
            // ---------------------------------------------------------------
            // 12. Check need update or not
            //     auto download and install while after enter the game.
            //
            if (UpdateWrapper.IsUpdating())
            {
                ((App)App.Current).Action.StartKeepUpdate();
                // An update already in progress takes precedence, and the check and auto-update
                // flags are ignored.
                return;
            }
            #endregion

            #region Auto Check after Boot
            // ---------------------------------------------------------------
            // 13. Check parameter
            //     need to do something, how to do according to parameters
            //
            if (AutoCheck)
            {
                ((App)App.Current).Action.StartCheck(false, true);
                // A check ends the sequence here. AutoUpdate is only acted on when AutoCheck is
                // false.
                return;
            }
            #endregion

            #region Auto Check And Update
            // ---------------------------------------------------------------
            // 14. Check parameter
            //     need to do something, how to do according to parameters
            //
            if (AutoUpdate)
            {
                ((App)App.Current).Action.StartAutoUpdate();
            }
            #endregion
        }

        // =========================================================================
        /// <summary>
        /// Check single instance of live update.
        /// </summary>
        /// <returns>
        /// True if other instance has been started, false other wise.
        /// </returns>
        // =========================================================================
        private bool CheckSingleInstance()
        {
            /**
             * 1. Check mutex
             *    Use Win32 create mutex to check is the other instance exist
             */
            Win32Natives.CreateMutex(IntPtr.Zero, false, "BRIVERIALiveUpdateMutex");
            // GetLastError must be read right after CreateMutex, before any other call can
            // overwrite it. ERROR_ACCESS_DENIED also counts as "already running", because a mutex
            // owned by another user or session cannot be opened.
            int nErrCode = Win32Natives.GetLastError();
            if (nErrCode == Win32Natives.ERROR_ALREADY_EXISTS ||
                nErrCode == Win32Natives.ERROR_ACCESS_DENIED)
            {
                // Another instance running, active it.
                IntPtr hEvent = Win32Natives.OpenEvent(Win32Natives.EVENT_ALL_ACCESS, true, "BRIVERIALiveUpdateShowEvent");
                // ---------------------------------------------------------------
                nErrCode = Win32Natives.GetLastError();
                // If the show event cannot be opened, the other instance is not signalled, but
                // this one still reports that it found another instance and exits.
                if (hEvent != IntPtr.Zero)
                {
                    if (nErrCode == 0 || nErrCode == Win32Natives.ERROR_ALREADY_EXISTS)
                    {
                        // Raise event, tell other process to show main window.
                        // This function will set event state to signaled.
                        Win32Natives.SetEvent(hEvent);
                    }
                }
                // The mutex handle is never closed, so it lives for the whole process and keeps
                // marking this instance as running.
                return true;
            }

            return false;
        }
    }
}
