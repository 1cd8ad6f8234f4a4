/*
 * Holds the WPF entry point of an updater application, the native bindings it calls and three
 * small UI pieces. Main builds App and runs it, and OnStartup resets the StartMgr flags, calls
 * SettingMgr.MergeOldVersionRegister, overrides the flags from the command-line arguments, calls
 * StartMgr.Startup and then subscribes to power-mode changes. App's managers and its MUI, MainWnd,
 * TrayIcon and PP properties are shared state: windows reach them through Application.Current cast
 * to App, as ErrorMsg does for strings and for error recovery. Native work goes through the static
 * UpdateWrapper and Win32Natives classes, and UpdateWrapper.Failed and EqualResult read the uint
 * result codes. The generated Properties classes supply lazily created resource and settings
 * accessors.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Documents;
using System.Reflection;
using System.ComponentModel;
using Microsoft.Win32;
using LiveUpdate.Controller;
using LiveUpdate.View;
using LiveUpdate.Interop;
using LiveUpdate.Utility;
// The Loading control's style is in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
namespace LiveUpdate
{
    using System;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Documents;
using Microsoft.Win32;
using LiveUpdate.Controller;
using LiveUpdate.View;
using LiveUpdate.Interop;
using LiveUpdate.Utility;
using System.Reflection;
using System.ComponentModel;


    /// <summary>
    /// Application object that owns the process-wide managers and exposes the UI objects that other
    /// code attaches. Its handlers run on the UI thread that Run starts, apart from power events,
    /// which are raised by SystemEvents.
    /// </summary>
    public class App : System.Windows.Application
    {
        // Private Data Members
        private bool m_isUpdating = false;
        /// <summary>
        /// The three managers are created when App is constructed in Main. That is before Run
        /// raises Startup, so OnStartup can use them at once.
        /// </summary>
        StartMgr m_start = new StartMgr();
        ActionMgr m_action = new ActionMgr();
        SettingMgr m_setting = new SettingMgr();

        // public interfaces
        public StartMgr Start { get { return m_start; } }
        /// <summary>
        /// Returns the same ActionMgr instance for the life of the App, because m_action is only
        /// assigned in its initializer.
        /// </summary>
        public ActionMgr Action { get { return m_action; } }
        public SettingMgr Setting { get { return m_setting; } }
        /// <summary>
        /// These four properties start as null and are filled in by other code. That is why
        /// QuitProcess and the power handler test MainWnd and TrayIcon before touching them.
        /// </summary>
        public MUIString MUI { get; set; }
        public MainWindow MainWnd { get; set; }
        public TrayNotifier TrayIcon { get; set; }
        public PPNotify PP { get; set; }

        /// <summary>
        /// WPF needs the UI thread to be a single-threaded apartment, and without this attribute
        /// creating the first window throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            // Run starts the dispatcher loop and raises Startup, which reaches OnStartup. It only
            // returns when the application shuts down, and QuitProcess ends the process before
            // that can happen.
            app.Run();
        }

        /// <summary>
        /// Shuts down the UI and the action manager in a fixed order and then kills the process. No
        /// code after a call to this method runs.
        /// </summary>
        public void QuitProcess()
        {
            if (MainWnd != null)
            {
                MainWnd.Close();
            }

            if (TrayIcon != null)
            {
                TrayIcon.Close();
            }

            if (Action != null)
            {
                Action.Close();
            }

            // Environment.Exit ends the process with exit code 0 at once, even if other windows
            // such as an AboutWindow are still open and even though Run has not returned.
            System.Environment.Exit(0);
        }

        // OnStartup
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call raises the Startup event before any of the flag handling below, so
            // Startup subscribers see the flags still at their earlier values.
            base.OnStartup(e);

            // Defaults applied on every start before the arguments are read: RunningMode on and
            // the other three flags off. An argument can only switch a flag away from its default.
            m_start.RunningMode = true;
            m_start.AutoCheck = false;
            m_start.AutoUpdate = false;
            m_start.HideMainUI = false;
            
            // Runs before the arguments are parsed and before Startup, so Startup sees the merged
            // settings.
            m_setting.MergeOldVersionRegister();

            // Read parameters sent from command line
            foreach(string param in e.Args)
            {
                // Matching is exact and only "/T" has both letter cases. "-Check" or "/check"
                // match nothing and are ignored, like any unknown argument, and a repeated
                // argument has the same effect as one. Example: arguments "/t -hide" give
                // RunningMode false, HideMainUI true, AutoCheck false and AutoUpdate false.
                if (param == "/T" || param == "/t")
                {
                    m_start.RunningMode = false;
                }

                if (param == "-check")
                {
                    m_start.AutoCheck = true;
                }

                if (param == "-critical")
                {
                    m_start.AutoUpdate = true;
                }

                if (param == "-hide")
                {
                    m_start.HideMainUI = true;
                }
            }
            
            // Start business processes
            m_start.Startup();

            // Add Event Handler
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        /// <summary>
        /// Handles the SystemEvents.PowerModeChanged subscription made at the end of OnStartup, so
        /// power changes during Startup are not seen. Suspend pauses the icon timer and may hide
        /// the window, and Resume restarts the timer. PowerModes.StatusChange falls through the
        /// switch with no effect.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    if (Action != null)
                    {
                        Action.ResumeIconTimer();
                    }
                    break;
                case PowerModes.Suspend:
                    if (Action != null)
                    {
                        Action.PauseIconTimer();
                    }
                    // The window is only hidden on suspend if it is shown and in Normal state.
                    // Minimized or maximized windows are left as they are, and Hide keeps the
                    // window object, so it can be shown again after resume.
                    if (MainWnd != null && MainWnd.Visibility == Visibility.Visible && MainWnd.WindowState == WindowState.Normal)
                    {
                        MainWnd.Hide();
                    }
                    break;
            }
        }

        /// <summary>
        /// With fromCache true, returns the stored answer without a native call. With false, it
        /// asks the native library and stores the result for later cached calls. Example:
        /// IsUpdating(true) before any uncached call returns false.
        /// </summary>
        public bool IsUpdating(bool fromCache)
        {
            // Check if it is really in updating
            if (!fromCache)
            {
                m_isUpdating = UpdateWrapper.IsUpdating();
            }
            return m_isUpdating;
        }
    }
}
namespace LiveUpdate.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Created on the first read of ResourceManager and reused afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// While this is null, resource lookups fall back to the current thread's CurrentUICulture.
        /// Setting it forces one culture for every lookup through this class.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // There is no lock, so two first reads at the same moment may each build a
                // manager. Whichever assignment lands last is the one kept.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LiveUpdate.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
namespace LiveUpdate.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.6.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Built once when the type is first used. ApplicationSettingsBase.Synchronized returns a
        /// wrapper whose property access is synchronized across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
namespace LiveUpdate.Interop
{
    using System;
using System.Runtime.InteropServices;

    /// <summary>
    /// P/Invoke bindings to the native update library. All of them use the cdecl convention and
    /// UTF-16 strings, and set SetLastError so Marshal.GetLastWin32Error can be read after a call.
    /// The uint results are meant to be read with Failed and EqualResult at the end of the class.
    /// </summary>
    public static class UpdateWrapper
    {
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsSupported([MarshalAs(UnmanagedType.LPWStr)]string moduleName, uint cbBuffer);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsRegistered();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Register();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CancelRegister();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsUpdating();

        /// <summary>
        /// The items array is marshalled In and Out, so the native side can fill its elements. The
        /// buffer is passed by reference, so the native side can read it and write a new value
        /// back.
        /// </summary>
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUpgradableItems(bool mode, [In, Out, MarshalAs(UnmanagedType.LPArray)] SwItem[] items, ref int buffer);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetUpgradableItemsForCheckButton(bool mode, [In, Out, MarshalAs(UnmanagedType.LPArray)] SwItem[] items, ref int buffer);        
        
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ValidateUpgradableItems([In, Out, MarshalAs(UnmanagedType.LPArray)] SwItem[] items, ref int buffer);

        /// <summary>
        /// The two delegates are turned into native function pointers. The caller must keep the
        /// delegate instances referenced for as long as the native side can call them, or the
        /// garbage collector may collect them.
        /// </summary>
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Update(uint ulUpdateType, bool mode, [MarshalAs(UnmanagedType.LPArray)] SwItem[] items, int count, DownloadProc downloadProc, UpdateProc updateProc);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint KeepUpdate(UpdateProc updateProc);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CancelUpdate();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetLogCount();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetLogItem(int index, ref LogItem item);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearLogs();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetVersionString();

        /// <summary>
        /// This one binds to a different native library from the rest of the class. With
        /// CharSet.Unicode, LPTStr marshals the url as a UTF-16 string, the same as LPWStr.
        /// </summary>
        [DllImport("adrvld.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ValidHTTPURL([MarshalAs(UnmanagedType.LPTStr)]string url, [MarshalAs(UnmanagedType.LPWStr)]string err);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTrigger(bool mode, IntPtr criticalUpdate, IntPtr normalCheck, IntPtr logon);

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsMetroMode();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckIfForegroundAppsExist();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckIfForegroundAppsExist2();
        
        /// <summary>
        /// Both flags are passed by reference, so the native call can write a value into each. A
        /// bool marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckIfSecialItemsExist(ref bool specialItem, ref bool specialItem2);
        
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoNothingWhenExiting();
 
        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckIfInFullScreenMode();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool UpdateBIOS_UEFI();

        [DllImport("alvupdt.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogGDPR();

        #region Utility methods

        /// <summary>
        /// Treats any code at or above 0x70000000 as failure. Example: 0x70000001 counts as failed
        /// and 0x6FFFFFFF does not.
        /// </summary>
        public static bool Failed(uint result)
        {
            return (result >= 0x70000000);
        }

        /// <summary>
        /// True when every bit set in resultCompare is also set in result. Example: result 0x5 with
        /// compare 0x4 gives 0x5 | 0x4 = 0x5, which is true. With compare 0x2 it gives 0x7, which
        /// is false. A compare value of 0 always matches.
        /// </summary>
        public static bool EqualResult(uint result, uint resultCompare)
        {
            return (result | resultCompare) == result;
        }
        #endregion
    }
}
namespace LiveUpdate.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 constants, structures and P/Invoke declarations, plus one helper that registers a
    /// message and lets it through the window message filter.
    /// </summary>
    public static class Win32Natives
    {
        #region System Error Codes
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_ALREADY_EXISTS = 183;
        #endregion

        #region Windows Messages
        public const int WM_CLOSE = 0x0010;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_USER = 0x0400;
        /// <summary>
        /// Resolves to 0x0400 + 100 = 0x0464.
        /// </summary>
        public const int WM_USER_SINGLETON = WM_USER + 100;
        public const int SC_CLOSE = 0xF060;
        /// <summary>
        /// Resolves to 0x0400 + 31 = 0x041F.
        /// </summary>
        public const int WM_CLOSE_PROCESS = WM_USER + 31;
        public const int SW_SHOW = 5;
        #endregion

        #region Windows Message - WM_POWERBROADCAST
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMSUSPEND = 4;
        public const int PBT_APMRESUMESUSPEND = 7;

        #endregion

        #region Filter Message
        public const int MSGFLT_ADD = 1;
        #endregion

        #region Shutdown Options
        public const int EWX_SHUTDOWN = 0x00000001;
        public const int EWX_REBOOT = 0x00000002;
        public const int EWX_FORCE = 0x00000004;
        #endregion

        #region Event
        public const int EVENT_ALL_ACCESS = 0x001F0003;
        #endregion

        #region WaitForSingleObject
        public const int WAIT_OBJECT_0 = 0;
        #endregion

        #region GetSystemMetrics
        public const int SM_CXSCREEN = 0;
        public const int SM_CYSCREEN = 1;
        #endregion

        #region Structures
        /// <summary>
        /// A 64-bit locally unique identifier split into two 32-bit halves, in the field order the
        /// native structure uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LUID
        {
            public uint LowPart;
            public uint HighPart;
        };

        /// <summary>
        /// A flattened layout with room for one privilege entry, a LUID plus its attributes, placed
        /// inline after the count. It therefore only matches a PrivilegeCount of 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public LUID Luid;
            public uint Attributes;
        };
        #endregion

        #region Win32 Functions
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetUserDefaultUILanguage();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetCurrentThreadId();
        
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool ChangeWindowMessageFilter(int message, int flag);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        public static extern bool LookupPrivilegeValue(string sysName, string privName, ref LUID luid);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        public static extern bool AdjustTokenPrivileges(
            IntPtr handle, bool dsall,
            ref TOKEN_PRIVILEGES newState, int len,
            IntPtr oldState, IntPtr retLen);

        [DllImport("user32.dll")]
        public static extern bool ExitWindowsEx(int uFlags,int dwReason);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateEvent(IntPtr hEvent, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenEvent(int designedAccess, bool bInheritHandle, string lpName);
        
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SetEvent(IntPtr hHandle);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int WaitForSingleObject(IntPtr hHandle, int milliseconds);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("winInet.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        /// <summary>
        /// The size field must hold the byte size of this structure, which is two uints, or 8
        /// bytes, before the structure is passed to ChangeWindowMessageFilterEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CHANGEFILTERSTRUCT
        {
            public uint size;
            public MessageFilterInfo info;
        }

        [DllImport("user32", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint msg, ChangeWindowMessageFilterExAction action, ref CHANGEFILTERSTRUCT changeInfo);

        public enum MessageFilterInfo : uint
        {
            None = 0,
            AlreadyAllowed = 1,
            AlreadyDisAllowed = 2,
            AllowedHigher = 3
        }

        public enum ChangeWindowMessageFilterExAction : uint
        {
            Reset = 0,
            Allow = 1,
            DisAllow = 2
        }

        /// <summary>
        /// Returns the system-wide id of a named window message, the same id for every process that
        /// registers the same name. It also allows that message through the UI privilege filter of
        /// the given window, so less privileged processes can post it there. The id is returned
        /// whether or not the filter change succeeded, because that call's result is ignored. The
        /// method returns 0 if an exception is thrown.
        /// </summary>
        public static uint RegisterAdvancedMessage(IntPtr handle, string message)
        {
            try
            {
                CHANGEFILTERSTRUCT cfs = new CHANGEFILTERSTRUCT();
                // Marshal.SizeOf on this two-uint structure gives 8, the size value the native
                // call checks.
                cfs.size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(cfs);
                cfs.info = Win32Natives.MessageFilterInfo.None;

                // RegisterWindowMessage returns 0 if registration fails, and the cast keeps that 0
                // as the result.
                var messageCode = (uint)RegisterWindowMessage(message);

                ChangeWindowMessageFilterEx(handle, messageCode, ChangeWindowMessageFilterExAction.Allow, ref cfs);

                return messageCode;
            }
            catch
            {
                // Covers, for example, an EntryPointNotFoundException on a system whose user32
                // lacks ChangeWindowMessageFilterEx. The method then reports 0 instead of
                // throwing.
                return 0;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetSystemMetrics(int index);

        [DllImport("shlwapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool PathFileExists(string path);

        [DllImport("Winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int timeEndPeriod(uint uPeriod);
        #endregion
    }
}
namespace LiveUpdate.View
{
    using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using LiveUpdate.Interop;

    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// The window is owned by the parent and centered on it only if the parent is visible.
        /// Otherwise it centers on the screen, since an owner that is not shown gives no useful
        /// place to center on. The version text comes from a native call made while the window is
        /// being built.
        /// </summary>
        public AboutWindow(Window parentWindow)
        {
            InitializeComponent();
            if(parentWindow.IsVisible)
            {
                this.Owner = parentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            VersionLabel.Content = "Ver " + UpdateWrapper.GetVersionString();
        }

        /// <summary>
        /// Looks up the FadeOut storyboard, which must be a resource reachable from this window or
        /// FindResource throws. It then starts the storyboard and closes the window through
        /// fadeOutCompleted once the animation finishes.
        /// </summary>
        void OnDeactivated(object sender, EventArgs e)
        {
            Storyboard sb = (Storyboard)this.FindResource("FadeOut");
            sb.Completed += new EventHandler(fadeOutCompleted);
            this.BeginStoryboard(sb);
        }

        /// <summary>
        /// An owned window gives activation back to its owner rather than starting the fade itself.
        /// A window without an owner starts the fade directly through OnDeactivated.
        /// </summary>
        void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Activate();
                return;
            }
            OnDeactivated(sender,e);
        }

        /// <summary>
        /// Closing here, rather than in OnDeactivated, lets the fade-out animation play in full
        /// first.
        /// </summary>
        void fadeOutCompleted(object sender, EventArgs e)
        { 
            this.Close();
        }
    }
}
namespace LiveUpdate.View
{
    using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

    /// <summary>
    /// ErrorMsg.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorMsg : Window
    {
        private MainWindow m_mainWndRef = null;
        private string m_errorContent = null;

        /// <summary>
        /// Needs App.MUI to be set before construction, because the button caption is read from it
        /// here. The error text is only stored now and is shown when the window loads.
        /// </summary>
        public ErrorMsg(MainWindow mainWnd, string errorContent)
        {
            InitializeComponent();
            this.Title = "ALUErrorWindow";   

            this.MsgComfirm.Content = (Application.Current as App).MUI.GetString("ID_Btn_OK");
            m_mainWndRef = mainWnd;
            m_errorContent = errorContent;
        }

        /// <summary>
        /// Centers over the main window using its position when this window loads. Example: main
        /// Left 100 and Width 800 with this Width 400 gives Left 100 + (800 − 400) / 2 = 300.
        /// </summary>
        private void ErrorMsg_Loaded(object sender, RoutedEventArgs e)
        {
            this.Left = m_mainWndRef.Left + (m_mainWndRef.Width - this.Width) / 2;
            this.Top = m_mainWndRef.Top + (m_mainWndRef.Height - this.Height) / 2;
            this.ErrorContent.Text = m_errorContent;
        }

        /// <summary>
        /// Lets the action manager recover from the error state before this window closes.
        /// </summary>
        private void MsgComfirm_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).Action.RecoverFromErrorWnd();
            this.Close();
        }

        /// <summary>
        /// DragMove throws InvalidOperationException unless the left button is down, so the state
        /// is checked first.
        /// </summary>
        private void ErrorMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
namespace LiveUpdate.View
{
    using System;
using System.Windows;
using System.Windows.Media;
    using System.Windows.Controls;

    /// <summary>
    /// A lookless control whose look comes from a theme style. ThemeInfo in this assembly points
    /// WPF at Themes/Generic.xaml for it.
    /// </summary>
    public class Loading : Control
    {
        public static readonly DependencyProperty FillColorProperty;

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the style keyed by this type in the theme
        /// dictionary. Without it the control would use the base Control style and show nothing of
        /// its own.
        /// </summary>
        static Loading()
        {
            //DefaultStyleKey属性用于 从主题样式中查找和这个控件自定义类匹配的Style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Loading), new FrameworkPropertyMetadata(typeof(Loading)));

            // Registers FillColor with Colors.DarkBlue as its default value, so the template shows
            // that color until it is set.
            FillColorProperty = DependencyProperty.Register("FillColor",
                typeof(Color),
                typeof(Loading),
                new UIPropertyMetadata(Colors.DarkBlue, OnUriChanged));
        }

        private static void OnUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// These attributes only inform designers and property grids. The value a control starts
        /// with comes from the metadata registered in the static constructor.
        /// </summary>
        [System.ComponentModel.Description("背景色"),
         System.ComponentModel.Category("个性配置"),
         System.ComponentModel.DefaultValue("#FF668899")]
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }
    }
}
