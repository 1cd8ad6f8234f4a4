/*
 * Mirrors a native software item record for marshaling. Field order and the fixed sizes taken from
 * UpdateConstants set the layout, which must match the native side, and strings are held inline.
 */
using System;
using System.Runtime.InteropServices;

namespace LiveUpdate.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SwItem
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte type;
        [MarshalAs(UnmanagedType.U1)]
        public byte severity;
        [MarshalAs(UnmanagedType.I4)]
        public int index;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_NAME_MAX_LENGTH)]
        public String name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_VERSION_MAX_LENGTH)]
        public String version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_DESCRIPTION_MAX_LENGTH)]
        public String description;
        [MarshalAs(UnmanagedType.U4)]
        public uint size;
        /// <summary>
        /// Holds DEF_MAX_DEPENDENCE, that is 20, 32-bit ints inline rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UpdateConstants.DEF_MAX_DEPENDENCE, ArraySubType = UnmanagedType.I4)]
        public int[] dependence;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_DESTPATH_MAX_LENGTH)]
        public String destPath;
        [MarshalAs(UnmanagedType.U4)]
        public uint releaseTime;
        /// <summary>
        /// Holds 128 STR entries inline, each DEF_NAME_MAX_LENGTH (256) UTF-16 characters long, so
        /// this field alone takes 128 × 512 = 65,536 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
        public STR[] hwInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UpdateConstants.DEF_TITLE_MAX_LENGTH)]
        public String title;
        [MarshalAs(UnmanagedType.Bool)]
        public bool isSpecial;
        [MarshalAs(UnmanagedType.Bool)]
        public bool isSpecial2;
    }
}
