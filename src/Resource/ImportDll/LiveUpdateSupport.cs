#region using directives

using System.Runtime.InteropServices;

#endregion

namespace LiveUpdate.Resource.ImportDll
{
    /// <summary>
    /// LiveUpdateSupport
    /// </summary>
    public class LiveUpdateSupport
    {
        /// <summary>
        /// file execute
        /// </summary>
        /// <param name="InstallFile"></param>
        /// <param name="EnvironmentDirectory"></param>
        /// <param name="lpParams"></param>
        /// <returns></returns>
        [DllImport("LiveUpdateSupport.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool FileExecute(string InstallFile, string EnvironmentDirectory, string lpParams);

        /// <summary>
        /// file execute ex
        /// </summary>
        /// <param name="InstallFile"></param>
        /// <param name="EnvironmentDirectory"></param>
        /// <param name="lpParams"></param>
        /// <param name="wait"></param>
        /// <returns></returns>
        [DllImport("LiveUpdateSupport.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool FileExecuteEX(string InstallFile, string EnvironmentDirectory, string lpParams, bool wait);

        /// <summary>
        /// method: public
        /// description: extract the specified folder to the specified directory
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        [DllImport("LiveUpdateSupport.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnZipFolder(string zipFile, string destination);

        /// <summary>
        /// method: public
        /// description: Permissions Modify
        /// </summary>
        [DllImport("LiveUpdateSupport.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern void InitializeSecurity();
    }
}
