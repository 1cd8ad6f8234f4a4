/*
 * Shows the program's update log in a window whose column headers and cell texts come from the MUI
 * string table. LogInfoCollection reads every entry through UpdateWrapper when the window is
 * built. It turns each stored second count into a local date and a 12-hour time, and maps severity
 * and success codes to localized words. Clicking a header sorts by that column, flipping direction
 * on each click. Selecting a row paints it white and repaints the previous one gray. Deleting
 * unbinds the list and clears the stored logs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LiveUpdate.Interop;
using LiveUpdate.Utility;

namespace LiveUpdate
{
    public partial class LogWindow : Window
    {
        /// <summary>
        /// Narrowest width in pixels a column may be dragged to; LogListView_DragDelta snaps
        /// narrower columns back to it.
        /// </summary>
        private const int MIN_WIDTH = 25;

        /// <summary>
        /// Filled once in the constructor and never reloaded while the window is open.
        /// </summary>
        private LogInfoCollection logInfo; 
        /// <summary>
        /// Position in logInfo of the row painted white; -1 until the first selection, so no row
        /// needs repainting then.
        /// </summary>
        private int lastSelectIndex = -1;
        private MUIString mui;

        public LogWindow(Window parentWindow)
        {
            InitializeComponent();
            // Passing true makes the handler run even after the header's Thumb has marked
            // DragDelta as handled.
            LogListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(LogListView_DragDelta), true);

            AdjustWindowSize();
            mui = (Application.Current as App).MUI;

            // GridViewColumnHeader_Click finds the sort field by comparing a clicked header with
            // these same strings, so both places must use the same IDs.
            LogGridView.Columns[0].Header = mui.GetString("ID_LogList_Date");
            LogGridView.Columns[1].Header = mui.GetString("ID_LogList_Time");
            LogGridView.Columns[2].Header = mui.GetString("ID_LogList_Severity");
            LogGridView.Columns[3].Header = mui.GetString("ID_LogList_Item");
            LogGridView.Columns[4].Header = mui.GetString("ID_LogList_Version");
            LogGridView.Columns[5].Header = mui.GetString("ID_LogList_Status");
            LogListView.View = LogGridView;

            // The constructor of LogInfoCollection does all the reading, so the list is full once
            // this returns.
            logInfo = new LogInfoCollection();
            LogListView.ItemsSource = logInfo;

            DeleteLogsButton.Content = mui.GetString("ID_Btn_LogDelete");
        }

        /// <summary>
        /// Sets a fixed size of 751 by 497 on every open.
        /// </summary>
        private void AdjustWindowSize()
        {
            Width = 751;
            Height = 497;
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void DeleteLogsButton_Click(object sender, RoutedEventArgs e)
        {
            // Unbinding empties the view at once; logInfo keeps its old rows but is no longer
            // shown.
            LogListView.ItemsSource = null;
            UpdateWrapper.ClearLogs();
        }

        private void LogListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only drags of a Thumb count; the column resize gripper is a Thumb templated inside a
            // GridViewColumnHeader.
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb == null) return;

            GridViewColumnHeader gvHeader = thumb.TemplatedParent as GridViewColumnHeader;
            // Example: dragging a column down to 10 px sets its Width back to 25.
            if (gvHeader != null && gvHeader.Column.ActualWidth < MIN_WIDTH)
            {
                gvHeader.Column.Width = MIN_WIDTH;
            }
        }

        private void LogListView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // The row's place in logInfo, not in the sorted view.
            int selectIndex = logInfo.IndexOf(LogListView.SelectedItem as LogInfo);
            // IndexOf returns -1 when the selection is cleared (SelectedItem is null), and then
            // nothing is repainted.
            if (selectIndex >= 0)
            {
                if (lastSelectIndex >= 0)
                {
                    // Gives the previous row back the gray that LogInfoCollection builds every row
                    // with.
                    logInfo[lastSelectIndex].FontColor
                                      = new SolidColorBrush(Color.FromRgb(78, 78, 78));
                }
                lastSelectIndex = selectIndex;
                logInfo[selectIndex].FontColor = Brushes.White;
                LogListView.Items.Refresh();
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // here we have to set sorting order by yourself.
            // firsty, check click column header
            if (e.OriginalSource is System.Windows.Controls.GridViewColumnHeader)
            {
                System.Windows.Controls.GridViewColumn clickColumn = 
                             (e.OriginalSource as System.Windows.Controls.GridViewColumnHeader).Column;
                if ( clickColumn != null )
                {
                    // A header matching none of the strings leaves fieldName empty, and a
                    // SortDescription on an empty name is still added.
                    String fieldName = ""; 
                    if ( clickColumn.Header.ToString() == mui.GetString("ID_LogList_Date") )
                    {
                        fieldName = "Date";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_LogList_Time"))
                    {
                        fieldName = "Time";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_LogList_Severity"))
                    {
                        fieldName = "Severity";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_LogList_Item"))
                    {
                        fieldName = "Item";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_LogList_Version"))
                    {
                        fieldName = "Version";
                    }
                    else if (clickColumn.Header.ToString() == mui.GetString("ID_LogList_Status"))
                    {
                        fieldName = "Status";
                    }
                    SortDescriptionCollection sdc = LogListView.Items.SortDescriptions;
                    ListSortDirection dir = ListSortDirection.Ascending;
                    // The new direction only flips the current first sort and ignores which column
                    // it was on. Ascending (0) becomes (0 + 1) % 2 = 1, Descending, and Descending
                    // becomes Ascending. So after Date ascending, a click on Time sorts Time
                    // descending. The very first click sorts ascending.
                    if (sdc.Count > 0)
                    {
                        dir =(ListSortDirection)(((int)sdc[0].Direction + 1) % 2);
                        // Only one sort key is kept at a time.
                        sdc.Clear();
                    }
                    // set sorting!
                    sdc.Add(new SortDescription(  fieldName, dir ));
                }
            }
        }
    }

    /// <summary>
    /// One log row for binding; each setter raises PropertyChanged only when the new value differs,
    /// and only for its own property name.
    /// </summary>
    public class LogInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string date;
        public string Date
        {
            get { return date; }
            set
            {
                if (date == value)
                    return;
                date = value;
                Notify("Date");
            }
        }

        private string time;
        public string Time
        {
            get { return time; }
            set
            {
                if (time == value)
                    return;
                time = value;
                Notify("Time");
            }
        }

        private string severity;
        public string Severity
        {
            get { return severity; }
            set
            {
                if (severity == value)
                    return;
                severity = value;
                Notify("Severity");
            }
        }

        private string itemName;
        public string Item
        {
            get { return itemName; }
            set
            {
                if (itemName == value)
                    return;
                itemName = value;
                Notify("Item");
            }
        }

        private string version;
        public string Version
        {
            get { return version; }
            set
            {
                if (version == value)
                    return;
                version = value;
                Notify("Version");
            }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set
            {
                if (status == value)
                    return;
                status = value;
                Notify("Status");
            }
        }

        private Brush fontColor;
        public Brush FontColor
        {
            get { return fontColor; }
            set
            {
                if (fontColor == value)
                    return;
                fontColor = value;
                Notify("FontColor");
            }
        }

        /// <summary>
        /// Writes the fields directly, so building a row raises no PropertyChanged events.
        /// </summary>
        public LogInfo(string date, string time, string severity, string itemName, string version, 
                         string status, Brush fontColor)
        {
            this.date = date;
            this.time = time;
            this.severity = severity;
            this.itemName = itemName;
            this.version = version;
            this.status = status;
            this.fontColor = fontColor;
        }
    };

    /// <summary>
    /// Reads every stored log entry in its constructor, in the order the wrapper gives them.
    /// </summary>
    public class LogInfoCollection : System.Collections.ObjectModel.ObservableCollection<LogInfo>
    {
        public LogInfoCollection()
        {
            // GetLogCount returns an unsigned count, and the int loop index is compared against
            // it.
            uint logCount = UpdateWrapper.GetLogCount();
            for (int i = 0; i < logCount; i++)
            {
                MUIString mui = (Application.Current as App).MUI;
                LogItem logItem = new LogItem();
                // GetLogItem fills logItem in place for entry i.
                UpdateWrapper.GetLogItem(i, ref logItem);

                // The offset in effect now is applied to every entry alike, whatever its own date.
                TimeSpan timezone_diff = DateTime.Now - DateTime.UtcNow; // local time from GMT timezone
                // logItem.time counts seconds from Constants.ORIGINAL_DATETIME; adding the current
                // offset of local time from UTC gives the local time shown.
                DateTime time = Constants.ORIGINAL_DATETIME + new TimeSpan(0, 0, logItem.time) + timezone_diff;

                // Zero-pads to a four-digit year and two-digit month and day, separated by
                // slashes.
                var date = String.Format("{0:D4}/{1:D2}/{2:D2}", (object)time.Year, (object)time.Month, (object)time.Day);
                // 12-hour clock: hour 0 gives 0 % 12 = 0, plus 12 × 1 = 12, "AM". Hour 12 gives 12
                // PM. Hour 13 gives 1 + 0 = 1 PM.
                var hour = String.Format("{0:D2}:{1:D2} {2}", 
                                                             (object)((time.Hour % 12) + 12 * ((time.Hour % 12) == 0 ? 1 : 0)), 
                                                             (object)time.Minute, 
                                                             (object)(time.Hour < 12 ? "AM" : "PM"));

                string severity = null;
                // Severity 1 reads as critical; any other value reads as recommended.
                if (logItem.severity == 1){ severity = mui.GetString("ID_Severity_Column_Critical"); }
                else { severity = mui.GetString("ID_Severity_Column_Recommended"); }

                string status = null;
                if (logItem.success == true) { status = mui.GetString("ID_Success"); }
                else { status = mui.GetString("ID_Fail"); }

                // The same gray that LogListView_SelectionChanged restores on a deselected row.
                Brush fontColor = new SolidColorBrush(Color.FromRgb(78, 78, 78));

                Add(new LogInfo(date, hour, severity, logItem.name, logItem.version, status, fontColor));
            }
        }
    }
}
