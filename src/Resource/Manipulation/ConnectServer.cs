/*
 * Reports whether the machine has an internet connection through the WinINet
 * InternetGetConnectedState call, and downloads a named remote file into a local folder through
 * ClientSocket. Before the download, the BIOS product name and SKU are read from the registry and
 * handed to ClientSocket along with the local path, so the request is prepared in the order
 * Initialize, setters, then GetRemoteFile.
 */
#region using directives

using System;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.ComponentModel;
using LiveUpdate.Resource.ImportDll;
using Microsoft.Win32;

#endregion

namespace LiveUpdate.Resource.Manipulation
{
    /// <summary>
    /// Describes Connection
    /// </summary>
    public class ConnectServer
    {
        /// <summary>
        /// method: Private
        /// description: determine from online
        /// </summary>
        /// <param name="dwFlag"></param>
        /// <param name="dwReserved"></param>
        /// <returns>Description: returns true Is On</returns>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        /// <summary>
        /// description: determine network status
        /// </summary>
        /// <returns>Network Network</returns>
        public bool GetNetworkStatus()
        {
            int mode = 0;

            // Only the boolean result is used; the flags written into mode are ignored.
            if (!InternetGetConnectedState(ref mode, 0))
                return false;

            return true;
        }

        /// <summary>
        /// Description: Download a remote file
        /// </summary>
        /// <param name="LocalPath"></param>
        /// <param name="RemoteFileName"></param>
        /// <returns></returns>
        public int DownloadRemoteFile(string LocalPath, string RemoteFileName)
        {
            int returnvalue = 3;

            AccessRegistry pReg = new AccessRegistry();

            try
            {
                // A nonzero result from Initialize returns 1 before the registry is read or
                // anything is requested.
                if (ClientSocket.Initialize() != 0)
                {
                    return 1;
                }

                string ProductName = pReg.ReadRegistry(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName");
                string _90Code = pReg.ReadRegistry(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemSKU");

                ClientSocket.SetLocalPath(LocalPath);
                ClientSocket.SetProdcutName(ProductName);
                ClientSocket.Set90Code(_90Code);

                // Result codes are 0 on success, 2 when GetRemoteFile returns nonzero, and 3 when
                // anything in the block throws, so callers can tell initialization, download and
                // exception failures apart.
                if ((ClientSocket.GetRemoteFile(RemoteFileName)) != 0)
                {
                    returnvalue = 2;
                }
                else
                {
                    returnvalue = 0;
                }
            }
            catch (Exception)
            {
                return 3;
            }

            return returnvalue;
        }
    }
}
