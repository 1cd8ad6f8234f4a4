using System;

namespace LiveUpdate.Interop
{
    /// <summary>
    /// These sizes and codes mirror the native update library. Changing any of them breaks the
    /// struct layouts or the result decoding.
    /// </summary>
    public static class UpdateConstants
    {
        /// <summary>
        /// Sets the length of SwItem.dependence.
        /// </summary>
        public const int DEF_MAX_DEPENDENCE = 20;                   // Depend item maximum length

        /// <summary>
        /// Counted in characters, not bytes. ByValTStr reserves one of them for the terminating
        /// NUL.
        /// </summary>
        public const int DEF_NAME_MAX_LENGTH = 256;                 // Name
        public const int DEF_VERSION_MAX_LENGTH = 64;               // Version
        public const int DEF_DESCRIPTION_MAX_LENGTH = 4096;         // Description
        public const int DEF_DESTPATH_MAX_LENGTH = 1024;            // Install Path
        public const int DEF_DATE_MAX_LENGTH = 256;                 // Date
        public const int DEF_HW_INFO_MAX_LENGTH = 32768;                // HW information maximum item
        public const int DEF_TITLE_MAX_LENGTH = 256;                // Title

        public const int DEF_LOG_DESCRIPTION_MAX_LENGTH = 256;      // Log item's description maximum length
        public const int DEF_LOG_SEVERITY_MAX_LENGTH = 256;         // Log item's severity maximum length
        public const int DEF_LOG_VERSION_MAX_LENGTH = 64;           // Log item's verion maximum length

        /// <summary>
        /// Mode flag values, apparently the stored form of RunningMode.
        /// </summary>
        public const int DEF_MODE_DEBUG = 0x00;      // Debug node 
        public const int DEF_MODE_RELEASE = 0x01;    // Release node 

        // ----------------------------------------------------------------------
        public const int DEF_ITEMTYPE_BIOS = 1;    // BIOS
        /// <summary>
        /// Item type codes found in SwItem.type and LogItem.type.
        /// </summary>
        public const int DEF_ITEMTYPE_DRIVER = 2;    // Driver
        public const int DEF_ITEMTYPE_AP = 3;    // Utility
        public const int DEF_ITEMTYPE_PATCH = 4;    // Patch
        public const int DEF_ITEMTYPE_NONE = -1;   //Invalid

        /// <summary>
        /// Severity codes found in SwItem.severity and LogItem.severity.
        /// </summary>
        public const int DEF_SEVERITY_RECOMMENDED = 0x00;
        public const int DEF_SEVERITY_CRITICAL = 0x01;

        // ----------------------------------------------------------------------
        public const uint DEF_ERROR_SUCCESS = 0x00000001;       // Process finish normal
        /// <summary>
        /// The success-side codes are single bits up to 0x100, so a result can combine several of
        /// them with OR. For example, 0x41 means success plus an item installed.
        /// </summary>
        public const uint DEF_ERROR_REBOOT_NEEDED = 0x00000002;       // Windows need to be reboot
        public const uint DEF_ERROR_SHUTDOWN_NEEDED = 0x00000004;       // Windows need to be shutdown
        public const uint DEF_ERROR_CANCELED = 0x00000008;       // Process has been cancelled
        public const uint DEF_ERROR_NO_MORE_UPDATE = 0x00000010;       // No more update
        public const uint DEF_ERROR_SELF_UPDATE = 0x00000020;       // Need update live update
        public const uint DEF_ERROR_INST_SUCCESS = 0x00000040;       // Install item successful
        public const uint DEF_ERROR_INST_FAIL = 0x00000080;       // Install item failed
        public const uint DEF_ERROR_SHUTDOWN2_NEEDED = 0x00000100;       // Windows need to be shutdown
        /// <summary>
        /// The failure codes are plain values from 0x70000000 upward, not bits, so they are
        /// compared with ==.
        /// </summary>
        public const uint DEF_ERROR_FAIL = 0x70000000;       // Error general

        public const uint DEF_ERROR_INSUFFICIENT_BUFFER = 0x70000001;       // Data buffer insufficient
        public const uint DEF_ERROR_DEPENDENCE = 0x70000002;       // Depend setting wrong
        public const uint DEF_ERROR_WINFLASH = 0x70000003;       // Winflash not be to ready
        public const uint DEF_ERROR_FAIL_CONNECT_SERVER = 0x70000004;       // Connect server fail.
        public const uint DEF_ERROR_INVALID_ARGUMENT = 0x70000005;       // Invalid argument.
        public const uint DEF_ERROR_INCOMPLETE_UPDATE = 0x70000006;       // Incomplete update has been found about same item.
        public const uint DEF_ERROR_MISMATCHED_ITEM = 0x70000007;       // The item which has been selected is mismatched with item.xml they are download.
        public const uint DEF_ERROR_NEW_LIVEUPDATE = 0x70000008;       // Need to be update LiveUpdate then run it.
        public const uint DEF_ERROR_MULTIPLE_INSTANCES = 0x70000009;       // You cannot run multiple instances of Live Update.

        /// <summary>
        /// Jumps from ...09 to ...10, so ...0A through ...0F are unused.
        /// </summary>
        public const uint DEF_ERROR_MULTIPLE_USERS = 0x70000010;        // Multiple users.
        public const uint DEF_ERROR_DISKFULL = 0x70000011;              // Not enough disk space.
        public const uint DEF_ERROR_INVALID_PATH = 0x70000012;          // Enroll to current user path. But cannot write.
        public const uint DEF_ERROR_BATTERY_LOW = 0x70000013;           // Battery power low.
        public const uint DEF_ERROR_NOT_SUPPORT = 0x70000014;           // Live update is not SUPPORT.
        // ======================================================================

        public const String DEF_MESSAGE_LOG_CHANGED = "The Log of BRIVERIA NB Live Update changed";


        /// <summary>
        /// REGEDIT
        /// </summary>
        public const String REGKEY_LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Must agree with the literal paths used in SettingMgr.
        /// </summary>
        public const String REGKEY_BRIVERIA_LIVEUPDATE = @"Software\BRIVERIA\BRIVERIA Live Update";
        public const String REGKEY_FULL_KEY = @"HKEY_LOCAL_MACHINE\Software\BRIVERIA\BRIVERIA Live Update";
        /// <summary>
        /// The "_2" names are the current format that SettingMgr.MergeOldVersionRegister migrates
        /// to. FirstRun has no suffix.
        /// </summary>
        public const String REGVALUE_RUNNINGMODE = @"isReleaseRunningMode_2";
        public const String REGVALUE_UPDATECOUNT = @"UpdateCount_2";
        public const String REGVALUE_SELECTCOUNT = @"SelectCount_2";
        public const String REGVALUE_TOTALITEMCOUNT = @"TotalItemCount_2";
        public const String REGVALUE_FREQUENCY = @"Frequency_2";
        public const String REGVALUE_DAY = @"Day_2";
        public const String REGVALUE_TIME = @"Time_2";
        public const String REGVALUE_LASTINSTALLTIME = @"LastInstallTime_2";
        public const String REGVALUE_CRITICALUPDATE = @"Critical_Update_2";
        public const String REGVALUE_RECOMMENDEDUPDATE = @"Recommended_Update_2";
        public const String REGVALUE_LASTCHECKTIME = @"LastCheckTime_2";
        public const String REGVALUE_REBOOT_OR_SHUTDOWN = @"RebootOrShutdown_2";
        public const String REGVALUE_CURRENT_UPDATE = @"CurrentUpdate_2";
        public const String REGVALUE_FIRST_RUN = @"FirstRun";

        /// <summary>
        /// UPDATE WAY
        /// </summary>
        public const int UPDATETYPE_UPDATE = 0;
        /// <summary>
        /// Selects which operation the native side performs.
        /// </summary>
        public const int UPDATETYPE_DOWNLOAD = 1;
        public const int UPDATETYPE_INSTALL = 2;
        public const int UPDATETYPE_UPDATE_SPECIAL = 3;
    }
}
