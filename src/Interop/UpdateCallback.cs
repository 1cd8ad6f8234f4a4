/*
 * Callback signatures that receive a UTF-16 item name and a percentage from native code.
 */
using System;
using System.Runtime.InteropServices;

namespace LiveUpdate.Interop
{
    public delegate void UpdateProc([MarshalAs(UnmanagedType.LPWStr)] String name, int percentage);
    public delegate void DownloadProc([MarshalAs(UnmanagedType.LPWStr)] String name, int percentage);
}
