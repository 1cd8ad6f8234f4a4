using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using LiveUpdate.Controller;
using LiveUpdate.Interop;
using Application = System.Windows.Application;

namespace LiveUpdate.Utility
{
    public enum PowerActions
    {
        Shutdown,
    }

    public static class SystemHelp
    {
        private const uint SE_PRIVILEGE_ENABLED = 0x00000002;

        public enum AtCtrl
        {
            Restart,
            Shutdown_NosleepRestart,
        }

        /// <summary>
        /// Hands the engine the scheduled tasks built from the settings: the automatic critical
        /// update (only under the Auto strategy), the periodic check (unless it is Never) and the
        /// start at logon.
        /// </summary>
        public static void SetTaskSchedule()
        {
            SettingMgr setting = ((App)Application.Current).Setting;
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            IntPtr criticalUpdate = IntPtr.Zero;
            if (setting.CriticalStrategy == UpdateStrategy.Auto)
            {
                TriggerCriticalUpdate critical = new TriggerCriticalUpdate();
                // Sunday to Saturday (1 to 7) become the bits 0x01 to 0x40 of daysOfWeek.
                critical.criticalEveryday = setting.UpdateItemFrequency == UpdateFrequency.Everyday;
                critical.daysOfWeek = critical.criticalEveryday ? 0 : 1 << ((int)setting.UpdateItemFrequency - 1);
                critical.startTime = DateTime.Today.AddHours((int)setting.UpdateItemTimePoint).ToString("yyyy-MM-ddTHH:mm:ss");
                criticalUpdate = ToNative(critical);
            }

            // The interval is in seconds, from the Frequency of the same name; Never is disabled.
            TriggerNormalCheck normal = new TriggerNormalCheck();
            normal.normalCheckEnable = setting.CheckItemFrequency != CheckFrequency.Never;
            normal.interval = normal.normalCheckEnable ? (int)Enum.Parse(typeof(Frequency), setting.CheckItemFrequency.ToString()) : (int)Frequency.None;
            normal.startTime = now;
            IntPtr normalCheck = ToNative(normal);

            TriggerLogon logon = new TriggerLogon();
            logon.logonEnable = true;
            logon.startTime = now;
            IntPtr logonTrigger = ToNative(logon);

            try
            {
                UpdateWrapper.SetTrigger(((App)Application.Current).Start.RunningMode, criticalUpdate, normalCheck, logonTrigger);
            }
            finally
            {
                FreeNative<TriggerCriticalUpdate>(criticalUpdate);
                FreeNative<TriggerNormalCheck>(normalCheck);
                FreeNative<TriggerLogon>(logonTrigger);
            }
        }

        private static IntPtr ToNative<T>(T value)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(value, ptr, false);
            return ptr;
        }

        private static void FreeNative<T>(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.DestroyStructure(ptr, typeof(T));
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The notification area of the taskbar; zero while the shell has not made it yet.
        /// </summary>
        public static IntPtr GetSystemTrayHandle()
        {
            IntPtr taskbar = Win32Natives.FindWindow("Shell_TrayWnd", null);
            if (taskbar == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            return Win32Natives.FindWindowEx(taskbar, IntPtr.Zero, "TrayNotifyWnd", null);
        }

        /// <summary>
        /// Runs action once, on a timer thread, after the given milliseconds.
        /// </summary>
        public static System.Timers.Timer SetTimeOut(double interval, Action action)
        {
            System.Timers.Timer timer = new System.Timers.Timer(interval);
            timer.AutoReset = false;
            timer.Elapsed += (sender, e) =>
            {
                timer.Dispose();
                action();
            };
            timer.Start();
            return timer;
        }

        public static void SystemPowerAction(PowerActions action)
        {
            SystemPowerAction((int)AtCtrl.Shutdown_NosleepRestart);
        }

        /// <summary>
        /// Enables SeShutdownPrivilege on the current token, which ExitWindowsEx needs, then asks
        /// Windows to restart (AtCtrl.Restart) or shut down.
        /// </summary>
        public static void SystemPowerAction(int atCtrl)
        {
            Win32Natives.LUID changedLuid = new Win32Natives.LUID();
            Win32Natives.LookupPrivilegeValue("", "SeShutdownPrivilege", ref changedLuid);
            Win32Natives.TOKEN_PRIVILEGES newState = new Win32Natives.TOKEN_PRIVILEGES();
            newState.PrivilegeCount = 1;
            newState.Luid = changedLuid;
            newState.Attributes = SE_PRIVILEGE_ENABLED;
            Win32Natives.AdjustTokenPrivileges(WindowsIdentity.GetCurrent().Token, false, ref newState, Marshal.SizeOf(newState), IntPtr.Zero, IntPtr.Zero);

            Win32Natives.ExitWindowsEx(atCtrl == (int)AtCtrl.Restart ? Win32Natives.EWX_REBOOT : Win32Natives.EWX_SHUTDOWN, 0);
        }
    }
}
