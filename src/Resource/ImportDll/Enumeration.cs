#region using directives

using System;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace LiveUpdate.Resource.ImportDll
{
    /// <summary>
    /// Enumeration
    /// </summary>
    public class Enumeration
    {
        /// <summary>
        /// Description: run EnuMsn
        /// </summary>
        /// <returns>Status Code</returns>
        [DllImport("Enumeration.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Run();

        /// <summary>
        /// Description: Gets from the collected data into the base File Version
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="ver">Filled by the native code, so a buffer of its capacity is passed.</param>
        /// <returns></returns>
        [DllImport("Enumeration.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetItemVersion(string strName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder ver);
    }
}
