#region using directives

using System;
using LiveUpdate.Resource.ImportDll;

#endregion

namespace LiveUpdate.Resource.Manipulation
{
    /// <summary>
    /// Introduce Deploy Package
    /// </summary>
    public class InstallPackage
    {
        /// <summary>
        /// folder path, File name, Configuration parameters
        /// </summary>
        /// <param name="DestFullPath"></param>
        /// <param name="DestFileName"></param>
        /// <param name="parameter"></param>
        /// <param name="Wait"></param>
        /// <returns></returns>
        public bool SetUp(string DestFullPath, string DestFileName, string parameter, bool Wait)
        {
            // Plain concatenation, so DestFullPath must end with a separator: "C:\Pkg\" +
            // "setup.exe" gives "C:\Pkg\setup.exe". The folder is also passed as the environment
            // directory.
            string DestFiel = DestFullPath + DestFileName;

            try
            {
                bool brise = LiveUpdateSupport.FileExecuteEX(DestFiel, DestFullPath, parameter, Wait);
                if (!(brise))
                    return false;
            }
            catch (Exception)
            {
                // A native failure and a thrown exception both give false.
                return false;
            }

            return true;
        }
    }
}
