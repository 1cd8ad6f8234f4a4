using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using LiveUpdate.Interop;
using LiveUpdate.Utility;

namespace LiveUpdate.Model
{
    /// <summary>
    /// Bound list of update rows. checkBoxList, forceSelectList, sizeList and itemIdList are
    /// parallel: entry i in each belongs to the i-th AddItem call. SortBy reorders only the
    /// collection, so after a sort a list index no longer matches the row's position.
    /// </summary>
    public class UpgradableItemCollection : ObservableCollection<UpgradableItem>
    {      
        public List<CheckBox> checkBoxList = new List<CheckBox>();
        /// <summary>
        /// Holds only the rows whose severity is critical; criticalItemCount counts the same rows.
        /// </summary>
        private List<CheckBox> criticalCheckBoxList = new List<CheckBox>();
        private List<bool> forceSelectList = new List<bool>();
        private List<int> sizeList = new List<int>();
        private List<int> itemIdList = new List<int>();
        private int criticalItemCount;

        private MUIString mui = (Application.Current as App).MUI;
        
        /// <summary>
        /// Each flag flips after its sort runs, so the first sort on a column is descending and the
        /// next one is ascending.
        /// </summary>
        private bool severitySort = false;
        private bool nameSort = false;
        private bool sizeSort = false;

        /// <summary>
        /// Stable insertion sort by Severity, Name or Size; any other value does nothing. Rows are
        /// written through Items, which bypasses the collection's change notifications, so a sort
        /// raises no CollectionChanged.
        /// </summary>
        public void SortBy(string value){
            if (value == "Severity")
            {
                int symbol = 1;
                if (severitySort)
                {
                    symbol = 1;
                }
                else
                {
                    symbol = -1;
                }

                for (int i = 1; i < this.Count; i++)
                {
                    UpgradableItem item = this.Items[i];
                    int index = i;
                    // Shifts the current row left past every predecessor whose comparison result
                    // equals symbol; equal keys stop the shift, so their order is kept.
                    while ((index > 0) && (String.Compare(this.Items[index - 1].Severity, item.Severity) == symbol))
                    {
                        this.Items[index] = this.Items[index-1];
                        index--;
                    }
                    this.Items[index] = item;
                }
                severitySort = !severitySort;
            }
            else if (value == "Name")
            {
                int symbol = 1;
                if (nameSort)
                {
                    symbol = 1;
                }
                else
                {
                    symbol = -1;
                }

                for (int i = 1; i < this.Count; i++)
                {
                    UpgradableItem item = this.Items[i];
                    int index = i;
                    while ((index > 0) && (String.Compare(this.Items[index - 1].Name, item.Name) == symbol))
                    {
                        this.Items[index] = this.Items[index - 1];
                        index--;
                    }
                    this.Items[index] = item;
                }

                nameSort = !nameSort;
            }
            else if (value == "Size")
            {
                if (sizeSort)
                {
                    for (int i = 1; i < this.Count; i++)
                    {
                        UpgradableItem item = this.Items[i];
                        int index = i;
                        // Sizes are compared as bytes parsed back from the display text, not from
                        // sizeList, whose order does not follow the sort.
                        while ((index > 0) && (GetUnFormatSize(this.Items[index - 1].Size) > GetUnFormatSize(item.Size)))
                        {
                            this.Items[index] = this.Items[index - 1];
                            index--;
                        }
                        this.Items[index] = item;
                    }

                }
                else
                {
                    for (int i = 1; i < this.Count; i++)
                    {
                        UpgradableItem item = this.Items[i];
                        int index = i;
                        while ((index > 0) && (GetUnFormatSize(this.Items[index - 1].Size) < GetUnFormatSize(item.Size)))
                        {
                            this.Items[index] = this.Items[index - 1];
                            index--;
                        }
                        this.Items[index] = item;
                    }
                }
                sizeSort = !sizeSort;
            }
        }

        /// <summary>
        /// Turns DataConvertHelp.GetFormatSize text back into a byte count by its unit suffix; text
        /// with none of the three suffixes yields 0.
        /// </summary>
        private int GetUnFormatSize(string formatSize)
        {
            string UncalcSize = formatSize;
            string NumberSize;

            if (UncalcSize.Contains("bytes"))
            {
                NumberSize = UncalcSize.Replace("bytes", "");
                return ((int)(Convert.ToDouble(NumberSize)));
            }
            else if (UncalcSize.Contains("kb"))
            {
                NumberSize = UncalcSize.Replace("kb", "");
                return ((int)(Convert.ToDouble(NumberSize) * 1024));
            }
            else if (UncalcSize.Contains("mb"))
            {
                NumberSize = UncalcSize.Replace("mb", "");
                return ((int)(Convert.ToDouble(NumberSize) * 1024 * 1024));
            }
            else
            {
                return 0;
            }
            
        }

        /// <summary>
        /// listIndex, the item's position in ActionMgr.SwItems, is stored as the CheckBox
        /// DataContext; itemId is the engine's id that other items name as a dependence. size is in
        /// bytes. Critical items start ticked.
        /// </summary>
        public void AddItem(int listIndex, int itemId, byte severity, string name, string version,
                                int size, string detail, int releaseTime, bool isSelf)
        {
            CheckBox firstColumnCheckBox = new CheckBox();
            firstColumnCheckBox.Width = 13;
            firstColumnCheckBox.Height = 13;
            firstColumnCheckBox.DataContext = listIndex;

            string severityText;
            Brush severityColor;
            if (severity == (int)SWITEM_SEVERITY.SWITEM_SEVERITY_CRITICAL)
            {
                forceSelectList.Add(true);
                criticalCheckBoxList.Add(firstColumnCheckBox);
                criticalItemCount++;
                firstColumnCheckBox.IsChecked = true;
                severityText = mui.GetString("ID_Severity_Column_Critical");
                severityColor = new SolidColorBrush(Color.FromRgb(57, 134, 158));
            }
            else
            {
                forceSelectList.Add(false);
                severityText = mui.GetString("ID_Severity_Column_Recommended");
                severityColor = new SolidColorBrush(Color.FromRgb(89, 87, 87));
            }
            // Subscribed after the initial tick, so building the list does not refresh the window.
            firstColumnCheckBox.Checked += new RoutedEventHandler(firstColumnCheckBox_Checked);
            firstColumnCheckBox.Unchecked += new RoutedEventHandler(firstColumnCheckBox_Unchecked);
            // Appended in the same call as forceSelectList and sizeList to keep the parallel lists
            // aligned.
            checkBoxList.Add(firstColumnCheckBox);
            sizeList.Add(size);
            itemIdList.Add(itemId);

            Add(new UpgradableItem(firstColumnCheckBox, severityText, isSelf, version,
                                  DataConvertHelp.GetFormatSize(size), detail, name, releaseTime, severityColor));
        }

        /// <summary>
        /// Clears every parallel list and the count together; clearing only some of them would
        /// misalign their indices.
        /// </summary>
        public void ClearList()
        {
            checkBoxList.Clear();
            criticalCheckBoxList.Clear();
            forceSelectList.Clear();
            sizeList.Clear();
            itemIdList.Clear();
            criticalItemCount = 0;
            Clear();
        }

        // Manage checkbox checkes
        // Ticking a row ticks what it depends on before the window's summary is refreshed.
        public void firstColumnCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SelectDependencyItems((CheckBox)sender);
            firstColumnCheckBox_Unchecked(sender, e);
        }

        // The main window is not there yet while its constructor builds the first list.
        public void firstColumnCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if ((Application.Current as App).MainWnd != null)
            {
                (Application.Current as App).MainWnd.RefreshAfterCheckItemList();
            }
        }

        public void SelectAll()
        {
            SelectAllRows(true);
        }

        public void UnselectAll()
        {
            SelectAllRows(false);
        }

        public void SelectAllRows(bool isSelect)
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                if (isSelect == true)
                {
                    // An indeterminate box is treated as unselected here and as selected when
                    // clearing, so every box ends in the requested state. Each change raises
                    // Checked or Unchecked, which refreshes MainWindow.
                    if ((checkBoxList[i].IsChecked == false) || (checkBoxList[i].IsChecked == null))
                    {
                        checkBoxList[i].IsChecked = true;
                    }
                }
                else
                {
                    if ((checkBoxList[i].IsChecked == true) || (checkBoxList[i].IsChecked == null))
                    {
                        checkBoxList[i].IsChecked = false;
                    }
                }
            }
        }

        public void DisableCheckBox()
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                checkBoxList[i].IsEnabled = false;
            }
        }

        public void EnableCheckBox()
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                checkBoxList[i].IsEnabled = true;
            }
        }

        /// <summary>
        /// Matches by the item ID in itemIdList, not by list position. Only the first
        /// arraySize entries of dependencyArray are read. Checking a box raises Checked, which
        /// refreshes MainWindow.
        /// </summary>
        public void SelectDependencyItems(int[] dependencyArray, int arraySize)
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                int itemID = itemIdList[i];
                for (int j = 0; j < arraySize; j++)
                {
                    if (itemID == dependencyArray[j])
                    {
                        // Select checkbox
                        checkBoxList[i].IsChecked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ticks every item that a ticked item depends on; each tick raises Checked, which ticks
        /// what those depend on in turn.
        /// </summary>
        public void CheckAdjustDependence()
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                if (checkBoxList[i].IsChecked.Value)
                {
                    SelectDependencyItems(checkBoxList[i]);
                }
            }
        }

        /// <summary>
        /// The dependences come from the SwItem behind the row in ActionMgr.SwItems; the fixed
        /// array ends at its first unused (zero) entry.
        /// </summary>
        private void SelectDependencyItems(CheckBox checkBox)
        {
            int[] dependence = (Application.Current as App).Action.SwItems[(int)checkBox.DataContext].dependence;
            if (dependence != null)
            {
                int count = Array.IndexOf(dependence, 0);
                SelectDependencyItems(dependence, count < 0 ? dependence.Length : count);
            }
        }

        public int CriticalCount { get { return GetCriticalCount(); } }
        public int RecommendCount { get { return GetRecommendedCount(); } }
        public int CriticalSelectedCount { get { return GetCriticalSelectCount(); } }
        public int RecommendSelectedCount { get { return GetRecommendedSelectCount(); } }
        public int TotolSize { get { return GetSelectSize(); } }

        public int GetSelectCount()
        {
            int count = 0;
            foreach (CheckBox theCheckbox in checkBoxList)
            {
                // IsChecked.Value throws on an indeterminate box, so this count assumes every box
                // is either true or false.
                if (theCheckbox.IsChecked.Value == true)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetSelectSize()
        {
            int selectSize = 0;

            for (int i = 0; i < checkBoxList.Count; i++)
            {
                if (checkBoxList[i].IsChecked.Value == true)
                {
                    // Relies on sizeList[i] belonging to checkBoxList[i], both kept in add order.
                    selectSize += sizeList[i];
                }
            }
            return selectSize;
        }

        public int GetCriticalCount()
        {
            return criticalItemCount;
        }

        public int GetRecommendedCount()
        {
            return (Count - criticalItemCount);
        }

        public int GetCriticalSelectCount()
        {
            int count = 0;
            foreach (CheckBox theCheckbox in criticalCheckBoxList)
            {
                if (theCheckbox.IsChecked.Value == true)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetRecommendedSelectCount()
        {
            return (GetSelectCount()-GetCriticalSelectCount());
        }

        public void SelectCriticalItems()
        {
            for (int i = 0; i < forceSelectList.Count; i++)
            {
                if (forceSelectList[i] == true)
                {
                    checkBoxList[i].IsChecked = true;
                }
            }
        }

        public void SelectRecommendedItems()
        {
            for (int i = 0; i < forceSelectList.Count; i++)
            {
                if (forceSelectList[i] == false)
                {
                    checkBoxList[i].IsChecked = true;
                }
            }
        }

    }
}
