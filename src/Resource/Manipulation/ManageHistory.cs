/*
 * Keeps the update history in History.xml, resolved against the process's current directory, as an
 * EeeUpdate root holding one Item element per update with Catalog, Name, Size, Version, Display,
 * Description, Location, ID and Date children. The XmlDoc field is shared state: each public
 * method first builds a fresh document or loads the file into it, and only then calls
 * WriteHistoryFile, which appends to whatever document the field holds. ReadHistoryFile creates an
 * empty file when none exists, so calling it first lets AppendHistoryFile load successfully.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using LiveUpdate.Resource.Global;
using LiveUpdate.Resource.DataStructures;

#endregion

namespace LiveUpdate.Resource.Manipulation
{
    /// <summary>
    /// Manage History
    /// </summary>
    public class ManageHistory
    {
        /// <summary>
        /// fields: store update history list
        /// </summary>
        private List<UpdateItemInfo> UpdateHistoryList = new List<UpdateItemInfo>();
        /// <summary>
        /// Replaced by every public method and by CreateHistoryFile; WriteHistoryFile reads it, so
        /// it must hold a document with an EeeUpdate root before that call.
        /// </summary>
        private XmlDocument XmlDoc;
        private XmlElement XmlElem;

        /// <summary>
        /// method:
        /// description: create History File
        /// </summary>
        /// <returns></returns>
        private bool CreateHistoryFile()
        {
            XmlDoc = new XmlDocument();
            XmlDoc.RemoveAll();
            XmlDeclaration xmldeclaration = XmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlDoc.AppendChild(xmldeclaration);
            // Created with an empty prefix and namespace so the plain name "EeeUpdate" passed to
            // SelectSingleNode matches it without a namespace manager.
            XmlElem = XmlDoc.CreateElement("", "EeeUpdate", "");
            XmlDoc.AppendChild(XmlElem);
            // Saved by relative path, which lands in the current directory that ReadHistoryFile
            // checks.
            XmlDoc.Save("History.xml");
            return true;
        }

        /// <summary>
        /// method: 
        /// description: Write History File
        /// </summary>
        /// <param name="pUpdateItemInfo"></param>
        private void WriteHistoryFile(UpdateItemInfo pUpdateItemInfo)
        {
            // Looks up the root by name; if the document lacks an EeeUpdate root, node is null and
            // the final AppendChild throws.
            XmlNode node = XmlDoc.SelectSingleNode("EeeUpdate");

            XmlElement elem = XmlDoc.CreateElement("Item");

            XmlElement elemcatalog = XmlDoc.CreateElement("Catalog");
            elemcatalog.InnerText = pUpdateItemInfo.m_Catalog;
            elem.AppendChild(elemcatalog);

            XmlElement elemname = XmlDoc.CreateElement("Name");
            elemname.InnerText = pUpdateItemInfo.m_Name;
            elem.AppendChild(elemname);

            XmlElement elemsize = XmlDoc.CreateElement("Size");
            elemsize.InnerText = pUpdateItemInfo.m_Size;
            elem.AppendChild(elemsize);

            XmlElement elemversion = XmlDoc.CreateElement("Version");
            elemversion.InnerText = pUpdateItemInfo.m_Version;
            elem.AppendChild(elemversion);

            XmlElement elemdisplay = XmlDoc.CreateElement("Display");
            elemdisplay.InnerText = pUpdateItemInfo.m_displayname;
            elem.AppendChild(elemdisplay);
            XmlElement elemdescription = XmlDoc.CreateElement("Description");
            elemdescription.InnerText = pUpdateItemInfo.m_Description;
            elem.AppendChild(elemdescription);

            XmlElement elemlocation = XmlDoc.CreateElement("Location");
            elemlocation.InnerText = pUpdateItemInfo.m_RemoteFilename;
            elem.AppendChild(elemlocation);

            XmlElement elemid = XmlDoc.CreateElement("ID");
            elemid.InnerText = pUpdateItemInfo.m_ID;
            elem.AppendChild(elemid);

            // In this class m_Date is set only by AppendHistoryFile; RefreshHistoryFile writes
            // whatever date each item already carries.
            XmlElement elemDate = XmlDoc.CreateElement("Date");
            elemDate.InnerText = pUpdateItemInfo.m_Date;
            elem.AppendChild(elemDate);

            node.AppendChild(elem);
        }

        /// <summary>
        /// method: 
        /// description: refresh History File
        /// </summary>
        /// <param name="HistoryList"></param>
        /// <returns></returns>
        public bool RefreshHistoryFile(List<UpdateItemInfo> HistoryList)
        {

            // Builds a new document rather than loading the file, so the saved file holds exactly
            // HistoryList in list order and earlier entries are dropped; an empty list leaves just
            // the root.
            XmlDoc = new XmlDocument();
            XmlDoc.RemoveAll();
            XmlDeclaration xmldeclaration = XmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlDoc.AppendChild(xmldeclaration);
            XmlElem = XmlDoc.CreateElement("", "EeeUpdate", "");
            XmlDoc.AppendChild(XmlElem);

            for (int i = 0; i < HistoryList.Count; i++)
            {
                WriteHistoryFile(HistoryList[i]);
            }

            XmlDoc.Save("History.xml");

            return true;
        }

        /// <summary>
        /// method: 
        /// description: Update operation log add
        /// </summary>
        /// <param name="pUpdateItemInfo"></param>
        /// <returns></returns>
        public bool AppendHistoryFile(UpdateItemInfo pUpdateItemInfo)
        {
            XmlDoc = new XmlDocument();
            // Load throws if History.xml is missing, so the file must exist first, for example via
            // ReadHistoryFile.
            XmlDoc.Load("History.xml");

            CommonOperation pCommonOperation = new CommonOperation();
            // The item passed in is modified: its m_Date is overwritten with the current local
            // date before it is written.
            pUpdateItemInfo.m_Date = pCommonOperation.GetLocalSystemCurrentDate();

            WriteHistoryFile(pUpdateItemInfo);
            XmlDoc.Save("History.xml");

            return true;
        }

        /// <summary>
        /// method:
        /// description: Read the update log
        /// </summary>
        /// <returns>list of the updated history</returns>
        public List<UpdateItemInfo> ReadHistoryFile()
        {

            string curentDirector = Environment.CurrentDirectory;
            // Existence is checked against the current directory explicitly, while Load and Save
            // use the relative name; both resolve to the same file.
            if (!File.Exists(curentDirector + "\\History.xml"))
            {
                CreateHistoryFile();
            }

            // The same list instance is cleared and refilled on every call, so a list returned
            // earlier changes too.
            UpdateHistoryList.Clear();

            XmlDoc = new XmlDocument();
            XmlDoc.Load("History.xml");

            XmlNodeList nodelist = XmlDoc.SelectSingleNode("EeeUpdate").ChildNodes;
            foreach (XmlNode elem in nodelist)
            {
                string catalog = string.Empty;
                string m_name = string.Empty;
                string version = string.Empty;
                string display = string.Empty;
                string ID = string.Empty;
                string location = string.Empty;
                string size = string.Empty;
                string description = string.Empty;
                string date = string.Empty;

                // Each child of the root and of every Item is cast straight to XmlElement, so the
                // file must hold only element children there, no comments or text.
                XmlElement xe = (XmlElement)elem;
                XmlNodeList nls = xe.ChildNodes;
                foreach (XmlNode n in nls)
                {
                    XmlElement xe2 = (XmlElement)n;

                    // Unknown child names are ignored, and any missing child leaves its field as
                    // an empty string.
                    switch (xe2.Name)
                    {
                        case "Catalog":     /* Catalog */
                        catalog = xe2.InnerText;
                        break;

                        case "Name":        /* Name */
                        m_name = xe2.InnerText;
                        break;

                        case "Size":        /* Size */
                        size = xe2.InnerText;
                        break;

                        case "Version":     /* Version */
                        version = xe2.InnerText;
                        break;

                        case "Display":     /* Display */
                        display = xe2.InnerText;
                        break;

                        case "Description":  /* Description */
                        description = xe2.InnerText;
                        break;

                        case "Location":    /* Location */
                        location = xe2.InnerText;
                        break;

                        case "ID":          /* ID */
                        ID = xe2.InnerText;
                        break;

                        case "Date":        /* Date */
                        date = xe2.InnerText;
                        break;

                        default:
                        break;
                    }

                }
                // The constructor order differs from the XML order: location comes third and size
                // sixth, and 0 fills the argument that the file does not store.
                UpdateHistoryList.Add(new UpdateItemInfo(catalog, m_name, location, version, display, size, ID, description, 0, date));

            }

            // Writes the loaded document back unchanged.
            XmlDoc.Save("History.xml");

            return UpdateHistoryList;
        }
    }
}
