/*
 * Mirrors a native log record field by field for marshaling. It uses a sequential layout with
 * UTF-16 strings held inline in fixed-size character arrays, so field order and sizes must match
 * the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace LiveUpdate.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LogItem
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte type;
        [MarshalAs(UnmanagedType.Bool)]
        public bool success;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_NAME_MAX_LENGTH)]
        public String name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_LOG_DESCRIPTION_MAX_LENGTH)]
        public String description;
        /// <summary>
        /// Marshaled as an unsigned 32-bit value but held in a signed int.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int time;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_LOG_VERSION_MAX_LENGTH)]
        public String version;
        [MarshalAs(UnmanagedType.U1)]
        public byte severity;
    }
}
