#region using directives

using System;
using System.Runtime.InteropServices;
using LiveUpdate.Resource.DataStructures.XMLItem;

#endregion

namespace LiveUpdate.Resource.ImportDll
{
    /// <summary>
    /// Parser
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// method: SetFile
        /// description: sets the file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetFile(string fileName);

        /// <summary>
        /// method: Run
        /// description: running Parser
        /// </summary>
        /// <returns>Status Code</returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Run();

        /// <summary>
        /// method: ItemCount
        /// description: Gets the number of the collected data
        /// </summary>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ItemCount();

        /// <summary>
        /// method: GetName
        /// description: Gets the database name
        /// </summary>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetName();  

        /// <summary>
        /// method: GetID
        /// description: Gets the database ID
        /// </summary>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetID();

        /// <summary>
        /// method: Getcatlog
        /// description: Gets the database directory
        /// </summary>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCatalog();

        /// <summary>
        /// method: GetItem
        /// description: acquires the specified collection of data
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetItem(int index);

        /// <summary>
        /// method: SetItem
        /// description: sets the collected data
        /// </summary>
        /// <param name="index"></param>
        /// <param name="pcitem"></param>
        /// <returns></returns>
        [DllImport("Parser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetItem(int index, ref CItem pcitem);
    }
}
