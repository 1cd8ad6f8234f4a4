/*
 * Marshaled logon trigger settings. startTime is passed as a UTF-16 string pointer, and the flag
 * as a 4-byte BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace LiveUpdate.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TriggerLogon
    {
        [MarshalAs(UnmanagedType.Bool)]
        public bool logonEnable;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String startTime;
    }
}
