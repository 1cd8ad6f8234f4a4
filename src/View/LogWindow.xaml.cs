/*
 * Shows the application's log entries in a localized, sortable grid inside a draggable window. The
 * constructor labels the six columns from the MUI string table and binds the list to the
 * collection from Action.GetLogCollection(). A header click maps the header text back to a
 * property name by comparing it with the same MUI strings, so labels and sort keys must stay in
 * step. A DragDelta handler keeps columns at or above a minimum width, and the delete button
 * unbinds the list before the log is cleared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LiveUpdate.Utility;

namespace LiveUpdate.View
{
    /// <summary>
    /// LogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LogWindow : Window
    {
        MUIString mui;
        public LogWindow()
        {
            InitializeComponent();
            // Registered with handledEventsToo set to true, so the width clamp still runs when an
            // element inside the header has already marked the thumb's DragDelta as handled.
            LogListView.AddHandler(System.Windows.Controls.Primitives.Thumb.DragDeltaEvent, new DragDeltaEventHandler(LogListView_DragDelta), true);
            mui = (Application.Current as App).MUI;
            LogGridView.Columns[0].Header = mui.GetString("ID_LogList_Date");
            LogGridView.Columns[1].Header = mui.GetString("ID_LogList_Time");
            LogGridView.Columns[2].Header = mui.GetString("ID_LogList_Severity");
            LogGridView.Columns[3].Header = mui.GetString("ID_LogList_Item");
            LogGridView.Columns[4].Header = mui.GetString("ID_LogList_Version");
            LogGridView.Columns[5].Header = mui.GetString("ID_LogList_Status");
            LogListView.View = LogGridView;
            // Sorting in GridViewColumnHeader_Click works on LogListView.Items, the view over this
            // collection, and leaves the collection's own order unchanged.
            LogListView.ItemsSource = (Application.Current as App).Action.GetLogCollection();

            DeleteLogsButton.Content = mui.GetString("ID_Btn_LogDelete");
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, so the check guards the call.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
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
            // The list is unbound before ClearLog runs, and nothing in this window binds it again,
            // so the list stays empty until the window is opened again.
            LogListView.ItemsSource = null;
            (Application.Current as App).Action.ClearLog();
        }

        private void LogListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only drags that start on a Thumb whose templated parent is a column header are
            // handled; other drags are ignored.
            Thumb thumbReference = e.OriginalSource as Thumb;
            if (thumbReference == null) return;

            GridViewColumnHeader gvchReference = thumbReference.TemplatedParent as GridViewColumnHeader;
            // This check runs on every drag step, so a column dragged below LOGLIST_MIN_WIDTH
            // snaps back to that width straight away.
            if (gvchReference != null && gvchReference.Column.ActualWidth < Constants.LOGLIST_MIN_WIDTH)
            {
                gvchReference.Column.Width = Constants.LOGLIST_MIN_WIDTH;
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumn gvc = (e.OriginalSource as GridViewColumnHeader).Column;
                if (gvc != null)
                {
                    string sortParam = "";
                    // If two MUI strings were identical, the first matching branch would decide
                    // the sort key.
                    if (gvc.Header.ToString() == mui.GetString("ID_LogList_Date")) sortParam = "Date";
                    else if (gvc.Header.ToString() == mui.GetString("ID_LogList_Time")) sortParam = "Time";
                    else if (gvc.Header.ToString() == mui.GetString("ID_LogList_Severity")) sortParam = "Severity";
                    else if (gvc.Header.ToString() == mui.GetString("ID_LogList_Item")) sortParam = "Item";
                    else if (gvc.Header.ToString() == mui.GetString("ID_LogList_Version")) sortParam = "Version";
                    else if (gvc.Header.ToString() == mui.GetString("ID_LogList_Status")) sortParam = "Status";
                    SortDescriptionCollection sdc = LogListView.Items.SortDescriptions;
                    ListSortDirection direction = ListSortDirection.Ascending;
                    // This toggles the direction: Ascending is 0 and Descending is 1, so (0+1)%2 =
                    // 1 and (1+1)%2 = 0. The toggle uses the previous sort whatever column it was
                    // on, so clicking a new column right after an ascending sort gives a
                    // descending one.
                    if (sdc.Count > 0)
                    {
                        direction = (ListSortDirection)(((int)sdc[0].Direction + 1) % 2);
                        // Cleared so that only one sort key is ever active.
                        sdc.Clear();
                    }
                    sdc.Add(new SortDescription(sortParam, direction));
                }
            }
        }
    }
}
