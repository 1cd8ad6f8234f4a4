#region using directives

using System;
using System.Collections.Generic;
using LiveUpdate.Resource.ImportDll;
using System.Security.Principal;
using System.Runtime.InteropServices;
using LiveUpdate.Resource.DataStructures;
using LiveUpdate.Resource.DataStructures.XMLItem;
using System.Windows;
using LiveUpdate.Resource.Global;
using System.Windows.Controls;

#endregion

namespace LiveUpdate.Resource.Manipulation
{
    /// <summary>
    /// Management Update
    /// </summary>
    public class ManageUpdate
    {
        /// <summary>
        /// fields: create list
        /// </summary>
        private List<UpdateItemInfo> UpdateList = new List<UpdateItemInfo>();

        /// <summary>
        /// instantiate for object can connect service
        /// </summary>
        private ConnectServer pConnectServer = new ConnectServer();

        /// <summary>
        /// method: private
        /// description: compares to determine the need for version update.
        /// </summary>
        /// <param name="xmlversion">String variables, it represents the new version.</param>
        /// <param name="enumversion">String variables, it represents the old version.</param>
        /// <returns>Boolean variables, true for updated, false is not updated.</returns>
        private bool CheckVersion(string xmlversion, string enumversion)
        {
            try
            {

                // Empty input is never newer. Without a dot after the first character, both sides
                // compare as integers, so "5" over "3" is true, while a dotted installed version
                // makes ToInt32 throw, giving false. An installed value starting with NONE always
                // counts as older.
                if (xmlversion == string.Empty || enumversion == string.Empty)
                {
                    return false;
                }

                if (xmlversion.IndexOf(".") < 1)
                {
                    if (Convert.ToInt32(xmlversion) > Convert.ToInt32(enumversion))
                        return true;
                    else
                        return false;
                }
                else
                {

                    if (enumversion.IndexOf("NONE") == 0)
                    {
                        return true;
                    }

                }

            }
            catch (Exception ex)
            {
                Logger.WriteLog("CheckVersion " + ex.Message);
                Logger.WriteLog("CheckVersion Convert error.");
                return false;
            }


            try
            {

                // System.Version compares per component: "1.2.10" beats "1.2.9", and "1.2" is
                // below "1.2.0" because a missing part counts as -1. Fewer than two or more than
                // four parts throw, giving false.
                Version NewVersion = new Version(xmlversion);
                Version OldVersion = new Version(enumversion);
                if ((NewVersion > OldVersion) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("CheckVersion " + ex.Message);
                Logger.WriteLog("CheckVersion new Version() error");
                return false;
            }
        }

        /// <summary>
        /// method: public
        /// description: setting need to update the item in the list is not checked or checked state.
        /// </summary>
        /// <param name="TempUpdateList">List class, it represents the not processed list of update items.</param>
        /// <param name="name">String variables, it represents the software item name.</param>
        /// <param name="Checked">String variables, it represents item in the list is not checked or checked state.</param>
        /// <returns>List class, it represents the processed list of update items.</returns>
        public List<UpdateItemInfo> SetUpdateListChecked(List<UpdateItemInfo> TempUpdateList, string name, string Checked = "Y")
        {
            // Keeps the caller's list itself, so its items change in place, and every item with
            // that name is updated, not only the first.
            UpdateList = TempUpdateList;

            for (int i = 0; i < TempUpdateList.Count; i++)
            {
                if (UpdateList[i].m_Name == name)
                {
                    UpdateList[i].m_Checked = Checked;
                }
            }

            return UpdateList;
        }

        /// <summary>
        /// method: public.
        /// description: gets the update item the data collection.
        /// </summary>
        /// <returns>List class, it represents the item list of update.</returns>
        public List<UpdateItemInfo> GetUpdateList()
        {
            int rt = 3;
            // The flag is true only for code 0. On a download failure, UpdateList still holds the
            // previous result.
            rt = CheckUpdateItem();

            //Note Socket connection
            if (rt == 0)
            {
                Global.Global.SOCKETCONNETFlag = true;
            }
            else
            {
                Global.Global.SOCKETCONNETFlag = false;
            }
            return UpdateList;
        }

        /// <summary>
        /// method:
        /// Description: compare the version, check the project
        /// </summary>
        /// <returns></returns>
        private int CheckUpdateItem()
        {
            int rt = 3;

            int MaxItem = 0;
            string CurentDirector = Environment.CurrentDirectory;

            try
            {
                // The parser below reads update.xml from the same directory this download targets.
                rt = pConnectServer.DownloadRemoteFile(CurentDirector, "Utilities");

                if (rt != 0)
                {
                    Logger.WriteLog("ERROR_SOCKETCONNET: download XML");

                    return 2;
                }
                Parser.SetFile(CurentDirector + "\\update.xml");
                Parser.Run();

                MaxItem = Parser.ItemCount();

                CItem pcitem = new CItem();
                UpdateList.Clear();
                for (int i = 0; i < MaxItem; i++)
                {
                    // Copies the native item at index i into a managed CItem; indexes run from 0
                    // to ItemCount-1.
                    pcitem = (CItem)System.Runtime.InteropServices.Marshal.PtrToStructure(Parser.GetItem(i), typeof(CItem));

                    System.Text.StringBuilder buffer = new System.Text.StringBuilder(100);
                    string xmlversion = pcitem.m_Version;

                    Enumeration.Run();
                    // The bool result is ignored. If nothing is written, the buffer stays empty
                    // and CheckVersion returns false, leaving the item out.
                    Enumeration.GetItemVersion(pcitem.m_Name, buffer);

                    if (CheckVersion(xmlversion, buffer.ToString()) == true)
                    {

                        UpdateList.Add(new UpdateItemInfo(pcitem.m_Catalog,
                                                pcitem.m_Name,
                                                pcitem.m_Location,
                                                pcitem.m_Version,
                                                pcitem.m_DisplayName,
                                                pcitem.m_Size,
                                                pcitem.m_ID,
                                                pcitem.m_Discription,
                                                0,
                                                null
                                                ));
                    }
                }
            }
            catch (Exception)
            {
                // Items added before the exception stay in UpdateList.
                return 3;
            }

            return rt;
        }
    }
}
