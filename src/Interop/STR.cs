/*
 * Wraps one fixed-length inline UTF-16 string so that arrays of it marshal by value.
 */
using System;
using System.Runtime.InteropServices;

namespace LiveUpdate.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct STR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=UpdateConstants.DEF_NAME_MAX_LENGTH)]
        public String info;
    }
}
