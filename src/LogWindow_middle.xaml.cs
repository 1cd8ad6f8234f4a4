using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;


namespace LiveUpdate
{
    using Interop;
    using MUI;
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow_middle : Window
    {
        //Minimum width of separate column in LogListView.
        private const int MIN_WIDTH = 60;

        //The log information collection which contains detail log contents of each list item.
        private LogInfoCollection logInfo;

        //A reference of main ui extraction class.
        private MUIString mui;

        //The index of select list item.
        private int lastSelectIndex = -1;

        public LogWindow_middle(Window parentWindow)
        {
            InitializeComponent();

            // The column header marks its gripper's DragDelta as handled. Passing true makes this
            // handler run anyway, which lets the minimum column width be enforced.
            LogListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(LogListView_DragDelta), true);  //event handle

            // These sizes are 0.9 of the LogWindow_large sizes (2000 × 0.9 = 1800, 1388 × 0.9 =
            // 1249.2), scaled by DpiRate.
            AdjustWindowSize();

            mui = ((App)Application.Current).MUI;
            // These headers must stay in the XAML column order (Date, Time, Severity, Item,
            // Version, Status). GridViewColumnHeader_Click maps a header back to its column by
            // comparing it with these same localized strings.
            LogGridView.Columns[0].Header = mui.GetString("ID_LogList_Date");
            LogGridView.Columns[1].Header = mui.GetString("ID_LogList_Time");
            LogGridView.Columns[2].Header = mui.GetString("ID_LogList_Severity");
            LogGridView.Columns[3].Header = mui.GetString("ID_LogList_Item");
            LogGridView.Columns[4].Header = mui.GetString("ID_LogList_Version");
            LogGridView.Columns[5].Header = mui.GetString("ID_LogList_Status");
            LogListView.View = LogGridView;

            logInfo = new LogInfoCollection();
            // The collection is also kept in logInfo because the selection handler indexes into it
            // directly.
            LogListView.ItemsSource = logInfo;

            DeleteLogsButton.Content = mui.GetString("ID_Btn_LogDelete");
        }

        private void AdjustWindowSize()
        {
            this.Width = 1800 * ((App)Application.Current).DpiRate;

            this.Height = 1249.2 * ((App)Application.Current).DpiRate;
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            //Close this window.
            Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            //Minimize this window.
            WindowState = WindowState.Minimized;
        }

        //Function of DeleteLogsButton. When this button is clicked, the log items in the LogListView are deleted and the log xml is also cleared.
        private void DeleteLogsButton_Click(object sender, RoutedEventArgs e)
        {
            // Detaching ItemsSource empties the list on screen; the stored logs are then cleared.
            LogListView.ItemsSource = null;
            UpdateWrapper.ClearLogs();
        }

        //If any of separate columns in LogListView is too narrow, restrict the column to have minimum width.
        private void LogListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only drags from a Thumb, such as a column header gripper, are handled here.
            Thumb senderThumb = e.OriginalSource as Thumb;
            if (senderThumb == null)
                return;

            GridViewColumnHeader senderColumn = senderThumb.TemplatedParent as GridViewColumnHeader;

            if (senderColumn != null)
            {
                // This is checked after the drag has been applied. A column dragged down to 40
                // snaps back to 60.
                if (senderColumn.Column.ActualWidth < MIN_WIDTH)
                {
                    senderColumn.Column.Width = MIN_WIDTH;
                }
            }
        }

        //The function when item of LogListView is selected. Change the font brush of the item.
        private void LogListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // The row's place in logInfo, not in the sorted view; -1 when the selection is
            // cleared. Nothing changes in that case, and lastSelectIndex keeps its old value.
            int lvSelectIndex = logInfo.IndexOf(LogListView.SelectedItem as LogInfo);

            if (lvSelectIndex >= 0)
            {
                //If there exists the last selected column, recover the font brush of the column.
                if (lastSelectIndex >= 0)
                {
                    // The previously selected row goes back to the normal grey text brush.
                    logInfo[lastSelectIndex].FontColor = new SolidColorBrush(Color.FromRgb(0x4E, 0x4E, 0x4E));
                }

                //In order to show the selected column clear, change the font brush of the column. 
                lastSelectIndex = lvSelectIndex;
                logInfo[lvSelectIndex].FontColor = Brushes.White;
                // This rebuilds the view so rows show their changed brushes; the current sort is
                // also applied again.
                LogListView.Items.Refresh();
            }
        }

        //Function of column header of LogListView. If c
        //lick it, sort function will be used to sort the Items of LogListView
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from any button inside the ListView bubble up to here. Only header clicks
            // pass this cast, and the filler header to the right of the last column has no Column.
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;

            if (header != null)
            {
                GridViewColumn column = header.Column;
                if (column != null)
                {
                    //Use the header of the column to distinguish which column's sort function hash been called.
                    string clickColumnHeaderString = "";
                    // The property names set below must match the Binding paths in the XAML
                    // columns. When two keys share the same text, the first match wins.
                    if (column.Header.ToString() == mui.GetString("ID_LogList_Date"))
                    {
                        clickColumnHeaderString = "Date";
                    }
                    else if (column.Header.ToString() == mui.GetString("ID_LogList_Time"))
                    {
                        clickColumnHeaderString = "Time";
                    }
                    else if (column.Header.ToString() == mui.GetString("ID_LogList_Severity"))
                    {
                        clickColumnHeaderString = "Severity";
                    }
                    else if (column.Header.ToString() == mui.GetString("ID_LogList_Item"))
                    {
                        clickColumnHeaderString = "Item";
                    }
                    else if (column.Header.ToString() == mui.GetString("ID_LogList_Version"))
                    {
                        clickColumnHeaderString = "Version";
                    }
                    else if (column.Header.ToString() == mui.GetString("ID_LogList_Status"))
                    {
                        clickColumnHeaderString = "Status";
                    }

                    //Clear the latest sort description and re-sort the items according to selected new column.
                    SortDescriptionCollection sorts = LogListView.Items.SortDescriptions;
                    ListSortDirection direction = ListSortDirection.Ascending;
                    if (sorts.Count > 0)
                    {
                        // The direction toggles between Ascending (0) and Descending (1). It flips
                        // even when a different column is clicked: with Date ascending, a click on
                        // Time sorts Time descending.
                        direction = (ListSortDirection)(((int)sorts[0].Direction + 1) % 2);
                        // Only one sort key is ever kept.
                        sorts.Clear();
                    }
                    sorts.Add(new SortDescription(clickColumnHeaderString, direction));
                }
            }
        }
    }
}
