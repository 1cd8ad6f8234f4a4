/*
 * Shows the update history as two lists, BIOS records and software records, built from what
 * ManageHistory.ReadHistoryFile returns, and lets the user delete selected rows after a
 * confirmation prompt. The constructor counts the records to size the scrolling canvas, then fills
 * the two display lists. UpdateHistoryList holds the full record list, which deletions edit and
 * write back through ManageHistory.RefreshHistoryFile. Records whose catalog is neither "BIOS" nor
 * "Software" stay in that list but are not counted or shown here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using LiveUpdate.Resource.Global;
using LiveUpdate.Resource.DataStructures;
using LiveUpdate.Resource.Manipulation;

namespace LiveUpdate
{
    /// <summary>
    /// Interaction logic for SubPageUpdateHistory.xaml
    /// </summary>
    public partial class SubPageUpdateHistory : Page
    {
        /// <summary>
        /// Display rows for the BIOS list; it also becomes the list's ItemsSource, so removing from
        /// it and calling Items.Refresh updates the list on screen.
        /// </summary>
        private List<UpdateHistoryData> HistoryBiosDataList = new List<UpdateHistoryData>();
        private List<UpdateHistoryData> HistorySWDataList = new List<UpdateHistoryData>();
        /// <summary>
        /// Every record read from the history file, including catalogs that are not displayed;
        /// deletions edit this list and save it whole.
        /// </summary>
        private List<UpdateItemInfo> UpdateHistoryList = new List<UpdateItemInfo>();
        private int BiosCount;
        private int SoftwareCount;

        public SubPageUpdateHistory()
        {
            InitializeComponent();
            // Counting runs first because it sets BiosCount and SoftwareCount, which the height
            // calculation below depends on.
            CalculateTotalNumber();
            RefreshSubPageUpdateHistory();

            // Each row takes 40 units and 4 extra rows are added; e.g. 5 BIOS and 3 software
            // records give 12 rows and a height of 480, while 2 and 3 give 9 rows, not over 10, so
            // the 400 minimum (10 rows) is used.
            if ((BiosCount + SoftwareCount + 4) > 10)
            {
                ScrollCanvas.Height =  (BiosCount + SoftwareCount + 4) * 40;
            }
            else
            {
                ScrollCanvas.Height = 400;
            }
        }

        private void CalculateTotalNumber()
        {
            BiosCount = 0;
            SoftwareCount = 0;
            ManageHistory Record = new ManageHistory();
            UpdateHistoryList = Record.ReadHistoryFile();
            foreach (UpdateItemInfo tempInfo in UpdateHistoryList)
            {
                // Catalog comparison is exact and case-sensitive, so a record cataloged as "bios"
                // is counted in neither total.
                if (tempInfo.m_Catalog == "BIOS")
                {
                    BiosCount++;
                }
                else if (tempInfo.m_Catalog == "Software")
                {
                    SoftwareCount++;
                }
            }
        }

        /// <summary>
        /// reconstitute the display messages for this page
        /// </summary>
        private void RefreshSubPageUpdateHistory()
        {
            PrepareHistoryDataList();

            // List<T> raises no change notifications, so the item views are refreshed by hand
            // whenever the lists behind them change.
            BiosHistoryList.Items.Refresh();
            SWHistoryList.Items.Refresh();

            if (HistoryBiosDataList.Count == 0)
            {
                BiosEmptyText.Visibility = Visibility.Visible;
                BiosHistoryList.Visibility = Visibility.Hidden;
            }
            else
            {
                BiosHistoryList.ItemsSource = HistoryBiosDataList;
                BiosEmptyText.Visibility = Visibility.Hidden;
            }

            if (HistorySWDataList.Count == 0)
            {
                SoftwareEmptyText.Visibility = Visibility.Visible;
                SWHistoryList.Visibility = Visibility.Hidden;
            }
            else
            {
                SWHistoryList.ItemsSource = HistorySWDataList;
                SoftwareEmptyText.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Get each item's history information
        /// </summary>
        private void PrepareHistoryDataList()
        {
            ManageHistory Record = new ManageHistory();
            UpdateHistoryList = Record.ReadHistoryFile();
            // Each matching record becomes one display row carrying its name, version, size and
            // date; rows are appended to whatever the display lists already hold.
            foreach (UpdateItemInfo tempInfo in UpdateHistoryList)
            {
                if (tempInfo.m_Catalog == "BIOS")
                {
                    HistoryBiosDataList.Add(new UpdateHistoryData(tempInfo.m_Name, tempInfo.m_Version,
                                                                tempInfo.m_Size, tempInfo.m_Date));
                }
                else if (tempInfo.m_Catalog == "Software")
                {
                    HistorySWDataList.Add(new UpdateHistoryData(tempInfo.m_Name, tempInfo.m_Version,
                                                                tempInfo.m_Size, tempInfo.m_Date));
                }
            }
        }

        private void RemoveBtnClick(object sender, RoutedEventArgs e)
        {
            int itemNumber = 0;
            bool DeleteFlag = false;

            // Selections from both lists are counted together, so one selected BIOS row and one
            // selected software row count as 2 and get the plural prompt.
            foreach (UpdateHistoryData BiosItem in BiosHistoryList.SelectedItems)
            {
                itemNumber++;
            }
            foreach (UpdateHistoryData SoftwareItem in SWHistoryList.SelectedItems)
            {
                itemNumber++;
            }
            
            if (itemNumber == 0)
            {
                Logger.WriteLog("You have not selected one item!");
                return;
            }

            if (itemNumber == 1)
            {
                MessageBoxWindow Notice = new MessageBoxWindow(Application.Current.Resources["RemoveOneFileKey"].ToString());
                // Deletion proceeds only when the prompt reports its Yes flag set; otherwise the
                // lists and file are left as they were.
                DeleteFlag = Notice.YesBtnFlag;
            }
            else if (itemNumber >= 2)
            {
                MessageBoxWindow DeleteNotice = new MessageBoxWindow(Application.Current.Resources["RemoveOneMoreFileKey"].ToString());
                DeleteFlag = DeleteNotice.YesBtnFlag;
            }
            if (DeleteFlag == true)
            {
                foreach (UpdateHistoryData BiosItem in BiosHistoryList.SelectedItems)
                {
                    // Each row is first removed from the stored records, which rewrites the
                    // history file when a match is found, and then from the display list.
                    DeleteUpdateHistoryListItem(BiosItem);
                    HistoryBiosDataList.Remove(BiosItem);
                }
                BiosHistoryList.Items.Refresh();

                foreach (UpdateHistoryData SoftwareItem in SWHistoryList.SelectedItems)
                {
                    DeleteUpdateHistoryListItem(SoftwareItem);
                    HistorySWDataList.Remove(SoftwareItem);
                }
                SWHistoryList.Items.Refresh();

                if (HistorySWDataList.Count == 0)
                {
                    SoftwareEmptyText.Visibility = Visibility.Visible;
                    SWHistoryList.Visibility = Visibility.Hidden;
                }
                if (HistoryBiosDataList.Count == 0)
                {
                    BiosEmptyText.Visibility = Visibility.Visible;
                    BiosHistoryList.Visibility = Visibility.Hidden;
                }
            }
            // Re-reads the history file to reset both totals and replace UpdateHistoryList with
            // what was just saved; this runs whether or not anything was deleted.
            CalculateTotalNumber();
        }

        /// <summary>
        /// remove one history item from UpdateHistoryList and save the history file
        /// </summary>
        /// <param name="BiosItem">
        /// item to remove
        /// </param>
        private void DeleteUpdateHistoryListItem(UpdateHistoryData BiosItem)
        {
            bool IsChanged = false;
            
            for (int i = 0; i < UpdateHistoryList.Count; i++)
            {
                // Records match on name and version only, so every record sharing both, whatever
                // its size or date, is removed in the same call.
                if (UpdateHistoryList[i].m_Name == BiosItem.FileName && UpdateHistoryList[i].m_Version == BiosItem.Version)
                {
                    // After RemoveAt(i) the next entry moves into slot i, so i steps back to
                    // examine it too.
                    UpdateHistoryList.RemoveAt(i);
                    i--;
                    IsChanged = true;
                }
            }

            // The file is rewritten only when at least one record was removed, so a row with no
            // matching record leaves the file untouched.
            if (IsChanged == true)
            {
                ManageHistory Record = new ManageHistory();
                Record.RefreshHistoryFile(UpdateHistoryList);
            }
        }

    }
}
