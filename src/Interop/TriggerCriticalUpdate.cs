/*
 * Marshaled schedule trigger settings. startTime is passed as a pointer to a UTF-16 string, and
 * the flag as a 4-byte BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace LiveUpdate.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TriggerCriticalUpdate
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool criticalEveryday;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String startTime;
        [MarshalAs(UnmanagedType.I4)]
        public int daysOfWeek;
    }
}
