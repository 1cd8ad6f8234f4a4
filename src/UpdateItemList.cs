using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using LiveUpdate.Properties;

namespace LiveUpdate 
{
    /// <summary>
    /// Bound list of update rows. checkBoxList, forceSelectList and sizeList are parallel: entry i
    /// in each belongs to the i-th AddItem call. SortBy reorders only the collection, so after a
    /// sort a list index no longer matches the row's position.
    /// </summary>
    public class UpdateItemList : ObservableCollection<UpdateItem>
    {      
        private MainWindow mainWindow;
        private ListType listTyle;
        public List<CheckBox> checkBoxList = new List<CheckBox>();
        /// <summary>
        /// Holds only the rows whose severity matched the localized critical text;
        /// criticalItemCount counts the same rows.
        /// </summary>
        private List<CheckBox> criticalCheckBoxList = new List<CheckBox>();
        private List<bool> forceSelectList = new List<bool>();
        private List<int> sizeList = new List<int>();
        private int criticalItemCount;

        private MUI.MUIString mui = (Application.Current as App).MUI;
        
        public UpdateItemList(MainWindow win, ListType type)
        {
            mainWindow = win;
            listTyle = type;
        }
        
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
                    UpdateItem item = this.Items[i];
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
                    UpdateItem item = this.Items[i];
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
                        UpdateItem item = this.Items[i];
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
                        UpdateItem item = this.Items[i];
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
        /// Picks the largest unit that keeps the value at least 1: 512 gives "512 bytes", 1536
        /// gives "1.50 kb", 3145728 gives "3.00 mb". The number uses the current culture's decimal
        /// separator.
        /// </summary>
        private void GetFormatSize(int size, ref string formatSize)
        {
            if (size < 1024)
            {
                formatSize = String.Format("{0} bytes", size);
            }
            else if (size < 1048576)
            {
                formatSize = String.Format("{0:F2} kb", size / 1024.0);
            }
            else
            {
                formatSize = String.Format("{0:F2} mb", (size / 1024.0) / 1024.0);
            }
        }

        /// <summary>
        /// Turns GetFormatSize text back into a byte count by its unit suffix; text with none of
        /// the three suffixes yields 0.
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
                return ((int)(Convert.ToDouble(NumberSize)) * 1024);
            }
            else if (UncalcSize.Contains("mb"))
            {
                NumberSize = UncalcSize.Replace("mb", "");
                return ((int)(Convert.ToDouble(NumberSize)) * 1024 * 1024);
            }
            else
            {
                return 0;
            }
            
        }

        /// <summary>
        /// itemIndex is stored as the CheckBox DataContext and is the value handed to MainWindow
        /// when the box is checked or unchecked. size is in bytes.
        /// </summary>
        public void AddItem(int itemIndex, int rowIndex, string severity, string item, string version, 
                                int size, string detail, int releaseTime)
        {
            CheckBox firstColumnCheckBox = new CheckBox();
            firstColumnCheckBox.Width = 13;
            firstColumnCheckBox.Height = 13;
            firstColumnCheckBox.DataContext = itemIndex;
            firstColumnCheckBox.Style = Settings.Default.CheckBoxStyle; 
            firstColumnCheckBox.Checked += new RoutedEventHandler(firstColumnCheckBox_Checked);
            firstColumnCheckBox.Unchecked += new RoutedEventHandler(firstColumnCheckBox_Unchecked);
            string CriticalString = mui.GetString("ID_Severity_Column_Critical");

            Brush severityColor;
            // A row counts as critical only if severity equals the localized critical text
            // exactly, so callers must pass that same localized string.
            if (severity == CriticalString)
            {
                forceSelectList.Add(true);
                criticalCheckBoxList.Add(firstColumnCheckBox);
                criticalItemCount++;
                severityColor = new SolidColorBrush(Color.FromRgb(235, 97, 0));
            }
            else
            {
                forceSelectList.Add(false);
                severityColor = new SolidColorBrush(Color.FromRgb(78, 78, 78));
            }
            // Appended in the same call as forceSelectList and sizeList to keep the parallel lists
            // aligned.
            checkBoxList.Add(firstColumnCheckBox);

            Grid item_4_ver2 = new Grid();
            item_4_ver2.Width = 238;
            item_4_ver2.Height = 20;

            FormattedText formattedText = new FormattedText(item,
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                12,
                Brushes.White);
            double TextWidth = formattedText.Width;

            ColumnDefinition column1 = new ColumnDefinition();
            column1.Width = GridLength.Auto;
            ColumnDefinition column2 = new ColumnDefinition();
            column2.Width = GridLength.Auto;
            item_4_ver2.ColumnDefinitions.Add(column1);
            item_4_ver2.ColumnDefinitions.Add(column2);

            Grid item_4_child = new Grid();
            RowDefinition row1 = new RowDefinition();
            row1.MinHeight = 2;
            RowDefinition row2 = new RowDefinition();
            row2.Height = GridLength.Auto;
            item_4_child.RowDefinitions.Add(row1);
            item_4_child.RowDefinitions.Add(row2);
            item_4_ver2.Children.Add(item_4_child);
            Grid.SetColumn(item_4_child, 0);

            TextBlock detailItem = new TextBlock();
            // Width is the text measured at Segoe UI 12 plus 20 of padding, so the cell fits the
            // name.
            detailItem.Width = TextWidth + 20;
            detailItem.Height = 30;
            detailItem.Text = item;
            item_4_child.Children.Add(detailItem);
            Grid.SetRow(detailItem, 1);

            sizeList.Add(size);

            string formatSize = String.Empty;
            this.GetFormatSize(size, ref formatSize);

            Add(new UpdateItem(firstColumnCheckBox, severity, item_4_ver2, version, 
                                  formatSize, detail, item, releaseTime, severityColor));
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
            criticalItemCount = 0;
            Clear();
        }

        // Manage checkbox checkes
        public void firstColumnCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox theCheckBox = (CheckBox)sender;
            int iitemIndex = (int)theCheckBox.DataContext;
            mainWindow.AddSelectItem(iitemIndex);
        }

        public void firstColumnCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox theCheckBox = (CheckBox)sender;
            int iitemIndex = (int)theCheckBox.DataContext;
            mainWindow.RemoveSelectItem(iitemIndex);
        }

        public void SelectAllRows(bool isSelect)
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                if (isSelect == true)
                {
                    // An indeterminate box is treated as unselected here and as selected when
                    // clearing, so every box ends in the requested state. Each change raises
                    // Checked or Unchecked, which reports to MainWindow.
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
        /// Matches by the item ID held in DataContext, not by list position. Only the first
        /// arraySize entries of dependencyArray are read. Checking a box raises Checked, which
        /// reports it to MainWindow.
        /// </summary>
        public void SelectDependencyItems(int[] dependencyArray, int arraySize)
        {
            for (int i = 0; i < checkBoxList.Count; i++)
            {
                int itemID = (int)checkBoxList[i].DataContext;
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
