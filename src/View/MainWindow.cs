/*
 * Drives the update window by switching canvases within one window as pages: checking, no updates,
 * working (idle or running), the item list and the settings. Each GoTo method sets the visibility
 * of every canvas it touches, fills counts and text from the list bound to ItemListView, and sets
 * App.Action.State. Shared state lives on the App object: Action, Setting, MUI and Start. The
 * constructor fills localized text first, then loads the item list and picks the first page. Once
 * loaded, the window hooks its native message loop. Numeric, registered and power messages then
 * refresh the list, record times, start checks or updates, and show errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Documents;
using System.Windows.Input;
using LiveUpdate.Interop;
using LiveUpdate.Model;
using LiveUpdate.Utility;
using LiveUpdate.Controller;

namespace LiveUpdate.View
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Standard Win32 power-management broadcast and its two event codes; WndProc reads the
        /// event code from wParam and reacts only to suspend and resume.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;
        private const uint PBT_APMSUSPEND = 0x0004;
        private const uint PBT_APMRESUMESUSPEND = 0x0007;

        /// <summary>
        /// Native handle of this window, filled in MainWindow_Loaded from the HwndSource; it stays
        /// IntPtr.Zero until the window has loaded.
        /// </summary>
        public IntPtr Hwnd = IntPtr.Zero;
        /// <summary>
        /// Ids of three registered window messages, assigned in MainWindow_Loaded and compared
        /// against incoming messages in WndProc; they hold 0 until that assignment runs.
        /// </summary>
        private uint WM_SHOWMAINWINDOW = 0;
        private uint WM_SHUTDOWN = 0;
        private uint WM_FORCECHECK = 0;

        public MainWindow()
        {
            InitializeComponent();   
     
            // Localized strings go in first, including the column headers that
            // GridViewColumnHeader_Click later matches; InitController then binds the list and
            // chooses the opening page.
            LoadMUIString();

            InitController();
        }

        /// <summary>
        /// Shows only the checking canvas and the loading animation, and collapses the critical
        /// notice directly instead of calling SetCriticalNoticePosition; it leaves App.Action.State
        /// and button enablement unchanged.
        /// </summary>
        public void GoToCheckingPage()
        {
            MainPageCanvas.Visibility = System.Windows.Visibility.Visible;

            StatusText.Visibility = System.Windows.Visibility.Collapsed;
            CriticalNotice.Visibility = System.Windows.Visibility.Collapsed;

            CheckingCan.Visibility = System.Windows.Visibility.Visible;
            NoUpdateCan.Visibility = System.Windows.Visibility.Collapsed;
            WorkingCan.Visibility = System.Windows.Visibility.Collapsed;
            UpdateSettingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateListCanvas.Visibility = System.Windows.Visibility.Collapsed;

            LoadingAnimation.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Shows the no-update canvas and re-enables the settings button and both labels, which
        /// GoToWorkRunningPage disables, then marks the process Idle.
        /// </summary>
        public void GoToNoUpdatePage()
        {
            MainPageCanvas.Visibility = System.Windows.Visibility.Visible;

            StatusText.Visibility = System.Windows.Visibility.Collapsed;

            NoUpdateCan.Visibility = System.Windows.Visibility.Visible;
            CheckingCan.Visibility = System.Windows.Visibility.Collapsed;
            WorkingCan.Visibility = System.Windows.Visibility.Collapsed;
            UpdateSettingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateListCanvas.Visibility = System.Windows.Visibility.Collapsed;

            LoadingAnimation.Visibility = System.Windows.Visibility.Hidden;
            Win32Natives.timeEndPeriod(1);  //  reduce system resolution

            UpdateSettingButton.IsEnabled = true;
            CriticalLabel.IsEnabled = true;
            OptionLabel.IsEnabled = true;

            // Called after NoUpdateCan is made visible, so the notice gets the offset for this
            // page.
            SetCriticalNoticePosition();

            App App = (App)Application.Current;
            App.Action.State = ProcessState.Idle;
        }

        /// <summary>
        /// Shows the working canvas with the check and install buttons, then refreshes the counts
        /// and the selection summary from the list bound to ItemListView and marks the process as
        /// having updates.
        /// </summary>
        public void GoToWorkIdlePage()
        {
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
            // With nothing bound yet, a list is fetched from Action only to read counts; it is not
            // assigned to ItemsSource, so the ListView stays unbound.
            if (ItemList == null)
            {
                ItemList = ((App)Application.Current).Action.GetUpgradableItems(true);
             }
            MainPageCanvas.Visibility = System.Windows.Visibility.Visible;

            StatusText.Visibility = System.Windows.Visibility.Collapsed;

            WorkingCan.Visibility = System.Windows.Visibility.Visible;

            CheckUpdateAtOnceButton.Visibility = System.Windows.Visibility.Visible;
            InstallUpdateButton.Visibility = System.Windows.Visibility.Visible;
            ProgressBarCanvas.Visibility = System.Windows.Visibility.Collapsed;
            CheckingCan.Visibility = System.Windows.Visibility.Collapsed;
            NoUpdateCan.Visibility = System.Windows.Visibility.Collapsed;
            UpdateSettingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateListCanvas.Visibility = System.Windows.Visibility.Collapsed;

            LoadingAnimation.Visibility = System.Windows.Visibility.Hidden;
            Win32Natives.timeEndPeriod(1);  //  reduce system resolution

            SetCriticalNoticePosition();

            CriticalNumber.Content = ItemList.CriticalCount.ToString();
            OptionNumber.Content = ItemList.RecommendCount.ToString();

            // ID_Status_Select is a composite format: {0} receives the selected critical count,
            // {1} the selected recommended count and {2} the size text from GetFormatSize.
            string formatter = ((App)Application.Current).MUI.GetString("ID_Status_Select");
            string formatString = String.Format(formatter, ItemList.CriticalSelectedCount, ItemList.RecommendSelectedCount,
                DataConvertHelp.GetFormatSize(ItemList.TotolSize));
            UpdateInfoHyperlink.Content = formatString;

            CheckUpdateAtOnceButton.IsEnabled = true;
            // Install is enabled only when at least one item of either kind is selected; with 0
            // and 0 the button stays visible but disabled.
            InstallUpdateButton.IsEnabled = (ItemList.CriticalSelectedCount > 0 || ItemList.RecommendSelectedCount > 0);
            UpdateSettingButton.IsEnabled = true;
            CriticalLabel.IsEnabled = true;
            OptionLabel.IsEnabled = true;

            App App = (App)Application.Current;
            App.Action.State = ProcessState.New_Program_For_Update;
        }

        /// <summary>
        /// Replaces the check and install buttons with the progress bar and status text and resets
        /// the bar to zero width with a blank percent label. It disables the settings button and
        /// labels so the selection cannot change during the update, and marks the process
        /// Busy_In_Updating. ProgressBarCallBack then advances the bar.
        /// </summary>
        public void GoToWorkRunningPage()
        {
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
            if (ItemList == null)
            {
                ItemList = ((App)Application.Current).Action.GetUpgradableItems(true);
            }

            MainPageCanvas.Visibility = System.Windows.Visibility.Visible;

            WorkingCan.Visibility = System.Windows.Visibility.Visible;

            CheckUpdateAtOnceButton.Visibility = System.Windows.Visibility.Collapsed;
            InstallUpdateButton.Visibility = System.Windows.Visibility.Collapsed;
            ProgressBarCanvas.Visibility = System.Windows.Visibility.Visible;
            CheckingCan.Visibility = System.Windows.Visibility.Collapsed;
            NoUpdateCan.Visibility = System.Windows.Visibility.Collapsed;
            UpdateSettingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateListCanvas.Visibility = System.Windows.Visibility.Collapsed;

            StatusText.Visibility = System.Windows.Visibility.Visible;

            SetCriticalNoticePosition();

            LoadingAnimation.Visibility = System.Windows.Visibility.Hidden;
            Win32Natives.timeEndPeriod(1);  //  reduce system resolution

            CriticalNumber.Content = ItemList.CriticalCount.ToString();
            OptionNumber.Content = ItemList.RecommendCount.ToString();

            string formatter = ((App)Application.Current).MUI.GetString("ID_Status_Select");
            string formatString = String.Format(formatter, ItemList.CriticalSelectedCount, ItemList.RecommendSelectedCount,
                DataConvertHelp.GetFormatSize(ItemList.TotolSize));
            UpdateInfoHyperlink.Content = formatString;

            // Starts the bar empty; ProgressBarCallBack sets its width as a share of
            // LoadingBarGrayImage.Width.
            LoadingBarImage.Width = 0;
            UpdatePercentLabel.Content = "";
            StatusText.Text = ((App)Application.Current).MUI.GetString("ID_Status_Download") + "...";
            UpdateSettingButton.IsEnabled = false;
            CriticalLabel.IsEnabled = false;
            OptionLabel.IsEnabled = false;

            App App = (App)Application.Current;
            App.Action.State = ProcessState.Busy_In_Updating;
        }

        /// <summary>
        /// Hides the main and settings canvases, shows the item list and sets the OK button from
        /// the current selection.
        /// </summary>
        public void GoToItemListPage()
        {
            LoadingAnimation.Visibility = System.Windows.Visibility.Hidden;
            Win32Natives.timeEndPeriod(1);  //  reduce system resolution

            MainPageCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateSettingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateListCanvas.Visibility = System.Windows.Visibility.Visible;

            RefreshAfterCheckItemList();
        }

        /// <summary>
        /// Enables OK only when at least one item is selected; it reads ItemsSource without a null
        /// check, so a list must already be bound.
        /// </summary>
        public void RefreshAfterCheckItemList()
        {
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
            OKButton.IsEnabled = (ItemList.CriticalSelectedCount > 0 || ItemList.RecommendSelectedCount > 0);
        }

        /// <summary>
        /// Updates the status line, bar width and percent label for one progress report, where name
        /// is the item being handled and installOrDownload picks between the update and download
        /// wording.
        /// </summary>
        public void ProgressBarCallBack(bool installOrDownload, string name, int percentage)
        {
            string[] selectNames = ((App)Application.Current).Setting.SelectedItemNames;
            int count = 0;

            // Linear search by name; when no entry matches, count ends equal to Length and the
            // status shows the name alone.
            for (count = 0; count < selectNames.Length; count++)
            {
                if (name == selectNames[count])
                {
                    break;
                }
            }

            if (count < selectNames.Length)
            {
                // Installing counts forward and downloading counts backward. With 3 selected names
                // and a match at position 0, installing shows (1/3) and downloading shows (3/3);
                // at position 2 they show (3/3) and (1/3).
                int index = installOrDownload ? (count + 1) : (selectNames.Length - count);
                StatusText.Text = name + " " + String.Format("({0}/{1})", index, selectNames.Length);
            }
            else
            {
                StatusText.Text = name;
            }

            // Width scales linearly. With a gray bar 200 wide and percentage 45, the bar becomes
            // 200 * 45 / 100 = 90. Any value outside 0..100 fills the bar completely.
            if (percentage >= 0 && percentage <= 100)
            {
                LoadingBarImage.Width =
                    (double)LoadingBarGrayImage.Width * percentage / 100;
            }
            else
            {
                LoadingBarImage.Width = LoadingBarGrayImage.Width;
            }

            string updateStr = ((App)Application.Current).MUI.GetString("ID_Status_Update");
            string downloadStr = ((App)Application.Current).MUI.GetString("ID_Status_Download");

            // The label uses the raw percentage, so an out-of-range value such as 120 still reads
            // "120%" while the bar shows full.
            UpdatePercentLabel.Content = (installOrDownload ? updateStr : downloadStr) + " " + percentage.ToString() + "%";
        }

        /// <summary>
        /// Collects the int held in the DataContext of each checked item's checkbox, in list order,
        /// not the item's position in the list. It returns an empty list when nothing is bound.
        /// </summary>
        public IList<int> GetSelectedIndexes()
        {
            IList<int> SelectedIndexes = new List<int>();
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;

            if (ItemList != null)
            {
                for (int index = 0; index < ItemList.Count; index++)
                {
                    UpgradableItem item = ItemList[index];
                    // IsChecked.Value requires a non-null IsChecked; an indeterminate checkbox
                    // would make .Value throw InvalidOperationException.
                    if (item.Selected.IsChecked.Value)
                    {
                        SelectedIndexes.Add((int)item.Selected.DataContext);
                    }
                }
            }

            return SelectedIndexes;
        }

        public void SelfEnabled(bool enabled)
        {
            // The gray mask is shown while the window is disabled and hidden again when it is
            // re-enabled.
            GrayMask.Visibility = enabled ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            this.IsEnabled = enabled;
        }

        /// <summary>
        /// Fills every static text and combo box entry from MUI by fixed index, so the XAML must
        /// already define at least that many items. The item order here must match the enum order
        /// that UpdateSettingButton_Click and SaveButton_Click convert to and from.
        /// </summary>
        private void LoadMUIString()
        {
            MUIString MUI = ((App)Application.Current).MUI;
            SettingMgr Setting = ((App)Application.Current).Setting;

            SettingToolTipTextBlock.Text = MUI.GetString("ID_Setting");
            MinimizeToolTipTextBlock.Text = MUI.GetString("ID_Minimize");
            CloseToolTipTextBlock.Text = MUI.GetString("ID_Close");

            NoUpdateLabel.Content = MUI.GetString("ID_No_Updates");
            CheckUpdateButton.Content = MUI.GetString("ID_Btn_Check_Update");
            CriticalNotice.Text = MUI.GetString("ID_Critical_Notice");

            CheckingLabel.Content = MUI.GetString("ID_Checking_Update");
            CancelCheckButton.Content = MUI.GetString("ID_Btn_Cancel");

            // Inlines are cleared before adding, so any text already in the label is replaced
            // rather than appended.
            CriticalLabel.Inlines.Clear();
            CriticalLabel.Inlines.Add(MUI.GetString("ID_Critical_Update"));
            OptionLabel.Inlines.Clear();
            OptionLabel.Inlines.Add(MUI.GetString("ID_Recommended_Update"));
            CheckUpdateAtOnceButton.Content = MUI.GetString("ID_Btn_Check_Update");
            InstallUpdateButton.Content = MUI.GetString("ID_Btn_Install");
            CancelInstallButton.Content = MUI.GetString("ID_Btn_Cancel");

            // Column 0 holds the checkboxes and keeps its XAML header; headers 1 to 3 later serve
            // as sort keys in GridViewColumnHeader_Click.
            itemGridView.Columns[1].Header = MUI.GetString("ID_UpdateList_Severity");
            itemGridView.Columns[2].Header = MUI.GetString("ID_UpdateList_Item");
            itemGridView.Columns[3].Header = MUI.GetString("ID_UpdateList_Size");
            OKButton.Content = MUI.GetString("ID_Btn_Install");
            CancelSelectButton.Content = MUI.GetString("ID_Btn_Cancel");

            CriticalTip.Content = MUI.GetString("ID_Critical_Update");
            CriticalUpdateComboBox.Items[0] = MUI.GetString("ID_AutoInstall");
            CriticalUpdateComboBox.Items[1] = MUI.GetString("ID_Check_Uninstall");

            RecommendedTip.Content = MUI.GetString("ID_Recommended_Update");
            RecommendedUpdateComboBox.Items[0] = MUI.GetString("ID_AutoInstall");
            RecommendedUpdateComboBox.Items[1] = MUI.GetString("ID_Check_Uninstall");
            RecommendedUpdateComboBox.Items[2] = MUI.GetString("ID_Never_Check");

            CheckUpdateTimeTip.Content = MUI.GetString("ID_CheckUpdate_Time");
            CheckUpdateComboBox.Items[0] = MUI.GetString("ID_Everyday");
            CheckUpdateComboBox.Items[1] = MUI.GetString("ID_Every_ThreeDay");
            CheckUpdateComboBox.Items[2] = MUI.GetString("ID_Everyweek");
            CheckUpdateComboBox.Items[3] = MUI.GetString("ID_Every_TwoWeek");
            CheckUpdateComboBox.Items[4] = MUI.GetString("ID_EveryMonth");
            CheckUpdateComboBox.Items[5] = MUI.GetString("ID_Every_TwoMonth");
            CheckUpdateComboBox.Items[6] = MUI.GetString("ID_Never_Check");

            AuoInstallTimeTip.Content = MUI.GetString("ID_AutoInstall_Time");
            InstallDateComboBox.Items[0] = MUI.GetString("ID_Everyday");
            InstallDateComboBox.Items[1] = MUI.GetString("ID_EverySunday");
            InstallDateComboBox.Items[2] = MUI.GetString("ID_EveryMonday");
            InstallDateComboBox.Items[3] = MUI.GetString("ID_EveryTuesday");
            InstallDateComboBox.Items[4] = MUI.GetString("ID_EveryWednesday");
            InstallDateComboBox.Items[5] = MUI.GetString("ID_EveryThursday");
            InstallDateComboBox.Items[6] = MUI.GetString("ID_EveryFriday");
            InstallDateComboBox.Items[7] = MUI.GetString("ID_EverySaturday");

            // Builds 12-hour labels with the hour as two digits. Hour 0 gives "AM 12:00", 9 gives
            // "AM 09:00", 12 gives "PM 12:00", 13 gives "PM 01:00" and 22 gives "PM 10:00".
            for (int hour = 0; hour < InstallTimeComboBox.Items.Count; hour++)
            {
                string dayPart = hour < 12 ? MUI.GetString("ID_AM") : MUI.GetString("ID_PM");
                string hourText;
                if (hour % 12 == 0)
                {
                    hourText = "12";
                }
                else if (hour % 12 == 10 || hour % 12 == 11)
                {
                    hourText = (hour % 12).ToString();
                }
                else
                {
                    hourText = "0" + (hour % 12).ToString();
                }
                InstallTimeComboBox.Items[hour] = dayPart + " " + hourText + ":00";
            }

            SaveButton.Content = MUI.GetString("ID_Btn_Save");
            CancelButton.Content = MUI.GetString("ID_Btn_Cancel");

            DateTime recentCheckTime = Setting.RecentCheckTime;
            // DateTime.MinValue means no check was recorded yet, so ID_None is shown instead of a
            // formatted time.
            if (recentCheckTime == DateTime.MinValue)
            {
                RecentCheckUpdateTextBlock.Text = MUI.GetString("ID_CheckUpdate_Time") + ": " + MUI.GetString("ID_None");
            }
            else
            {
                RecentCheckUpdateTextBlock.Text = MUI.GetString("ID_CheckUpdate_Time") + ": " + recentCheckTime.ToString("yyyy/MM/dd HH:mm");
            }

            DateTime lastInstallTime = Setting.LastInstallTime;
            if (lastInstallTime == DateTime.MinValue)
            {
                LastInstallTimeTextBlock.Text = MUI.GetString("ID_AutoInstall_Time") + ": " + MUI.GetString("ID_None");
            }
            else
            {
                LastInstallTimeTextBlock.Text = MUI.GetString("ID_AutoInstall_Time") + ": " + lastInstallTime.ToString("yyyy/MM/dd HH:mm");
            }

            CheckLogsHyperlink.Inlines.Clear();
            CheckLogsHyperlink.Inlines.Add(MUI.GetString("ID_Check_Logs"));
        }

        /// <summary>
        /// Binds the first item list, chooses the opening page from its counts and places the two
        /// check buttons against the right edge of the window.
        /// </summary>
        private void InitController()
        {
            ActionMgr actionMgr = ((App)Application.Current).Action;
            StartMgr startMgr = ((App)Application.Current).Start;

            Title = "LiveUpdateMainWindow";
            // The debug text is visible only when Start.RunningMode is false.
            DebugTextBlock.Visibility = startMgr.RunningMode ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            UpgradableItemCollection ItemList = actionMgr.GetUpgradableItems(true);
            // The checkbox cell template is installed before binding so rows render with it from
            // the start. SelectedIndex -1 keeps the detail panel hidden.
            SetItemListHeader();
            ItemListView.ItemsSource = ItemList;
            ItemListView.SelectedIndex = -1;

            // With no critical and no recommended items the no-update page is shown; any item of
            // either kind opens the idle working page.
            if (ItemList.CriticalCount == 0 && ItemList.RecommendCount == 0)
            {
                GoToNoUpdatePage();
            }
            else
            {
                GoToWorkIdlePage();
            }

            // Buttons are measured with unbounded space to get their natural width before layout.
            // With Width 600, a measured width of 80 and InstallUpdateButton.Width 100,
            // CheckUpdateButton goes to 600 - 57 - 80 = 463. CheckUpdateAtOnceButton goes to 600 -
            // 57 - 100 - 15 - 80 = 348, left of the install button with a 15-unit gap.
            CheckUpdateButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double buttonWidth = CheckUpdateButton.DesiredSize.Width;
            Canvas.SetLeft(CheckUpdateButton, this.Width - 57 - buttonWidth);

            CheckUpdateAtOnceButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            buttonWidth = CheckUpdateAtOnceButton.DesiredSize.Width;
            Canvas.SetLeft(CheckUpdateAtOnceButton, this.Width - 57 - InstallUpdateButton.Width - 15 - buttonWidth);
        }

        /// <summary>
        /// The first column's cells show each item's Selected checkbox itself as the content of a
        /// centered ContentControl. A DragDelta handler on the list enforces a minimum column
        /// width.
        /// </summary>
        private void SetItemListHeader()
        {
            DataTemplate template = new DataTemplate(typeof(CheckBox));
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ContentControl));
            factory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            factory.SetBinding(ContentControl.ContentProperty, new Binding("Selected"));
            template.VisualTree = factory;
            itemFirstColumn.CellTemplate = template;

            // The final true registers for DragDelta even when the header has already marked the
            // event handled, so column resizing is always seen.
            ItemListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(TitleListView_DragDelta), true);
        }

        /// <summary>
        /// The notice is shown only under the Auto strategy, at a vertical offset that
        /// depends on the visible canvas: 81 on the no-update page, 127 on the working page. Call
        /// this after the canvas visibilities are set, or the wrong offset is used.
        /// </summary>
        private void SetCriticalNoticePosition()
        {
            if (((App)Application.Current).Setting.CriticalStrategy != UpdateStrategy.Auto)
            {
                Canvas.SetTop(CriticalNotice, -1);
                CriticalNotice.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            if (NoUpdateCan.Visibility == System.Windows.Visibility.Visible)
            {
                Canvas.SetTop(CriticalNotice, 81);
                CriticalNotice.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            if (WorkingCan.Visibility == System.Windows.Visibility.Visible)
            {
                Canvas.SetTop(CriticalNotice, 127);
                CriticalNotice.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            // Reached when neither NoUpdateCan nor WorkingCan is Visible: the notice is parked at
            // -1 and collapsed, as in the non-Auto case.
            Canvas.SetTop(CriticalNotice, -1);
            CriticalNotice.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HwndSource exists only once the window is loaded, which is why the hook and the
            // handle are taken here rather than in the constructor.
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            source.AddHook(new HwndSourceHook(WndProc));
            Hwnd = source.Handle;

            WM_SHOWMAINWINDOW = Win32Natives.RegisterAdvancedMessage(Hwnd, "Show BRIVERIA LiveUpdate Window Message");
            WM_SHUTDOWN = Win32Natives.RegisterAdvancedMessage(Hwnd, "Shutdown BRIVERIA LiveUpdate Window Message");
            // AfterMainWindowLoaded runs after the hook, the handle and all three message ids are
            // in place.
            WM_FORCECHECK = Win32Natives.RegisterAdvancedMessage(Hwnd, "Forcely check upgradable items message");

            ((App)Application.Current).Start.AfterMainWindowLoaded();
        }

        /// <summary>
        /// Dispatches native messages: numeric ones report check and install results or ask for a
        /// check or update, registered ones show or hide the window, quit or force a check, and
        /// power events pause or resume the icon timer. For any recognized message whose wParam
        /// Failed, a shared tail maps the code to an error text, returns to the right page and
        /// usually shows an error window.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            App App = (App)Application.Current;
            // wParam carries a result code or flag, read as a 32-bit value and reinterpreted as
            // unsigned so it compares directly with constants such as 0x70001004.
            uint result = (uint)(int)wParam;

            // Message 1124 rebinds a fresh list and picks the page from its counts. When the
            // result is not a failure and EqualResult matches 1, 16 or 64, it also records the
            // check time, shows the count balloon and reports completion.
            if (msg == 1124)
            {
                UpgradableItemCollection ItemList = App.Action.GetUpgradableItems(false);
                // Clearing ItemsSource first forces the ListView to rebind even if the same
                // collection instance is returned.
                ItemListView.ItemsSource = null;
                ItemListView.ItemsSource = ItemList;
                ItemListView.SelectedIndex = -1;

                if (ItemList.CriticalCount == 0 && ItemList.RecommendCount == 0)
                {
                    GoToNoUpdatePage();
                }
                else
                {
                    GoToWorkIdlePage();
                    // Manual checking stays disabled here until Window_Deactivated turns it back
                    // on.
                    CheckUpdateAtOnceButton.IsEnabled = false;
                }

                if (!UpdateWrapper.Failed(result) &&
                    (UpdateWrapper.EqualResult(result, 1) || UpdateWrapper.EqualResult(result, 16) || UpdateWrapper.EqualResult(result, 64)))
                {
                    App.Setting.RecentCheckTime = DateTime.Now;
                    RecentCheckUpdateTextBlock.Text = App.MUI.GetString("ID_CheckUpdate_Time") + ": " + DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                    App.Action.ShowItemCountBallon();
                    App.Action.CheckUpgradableComplete();
                }
            }
            else if (msg == 1224)
            {
                // Message 1224 tests the non-failed result in a fixed order: 8 rechecks, 2
                // restarts, 4 and 256 shut down, and only then 1 or 64 without 32 finishes the
                // install. The first matching branch wins.
                if (!UpdateWrapper.Failed(result))
                {
                    if (UpdateWrapper.EqualResult(result, 8))
                    {
                        App.Action.StartCheck(false, true);
                    }
                    else if (UpdateWrapper.EqualResult(result, 2))
                    {
                        App.Action.NeedRestart();
                    }
                    else if (UpdateWrapper.EqualResult(result, 4))
                    {
                        App.Action.NeedShutdown();
                    }
                    else if (UpdateWrapper.EqualResult(result, 256))
                    {
                        App.Action.NeedShutdown2();
                    }
                    else if (!UpdateWrapper.EqualResult(result, 32) &&
                        (UpdateWrapper.EqualResult(result, 1) || UpdateWrapper.EqualResult(result, 64)))
                    {
                        // After a finished install, a new check starts and the install time is
                        // stored and shown.
                        StatusText.Text = App.MUI.GetString("ID_Update_Finish_Detect");
                        App.Action.StartCheck(false, true);
                        App.Setting.LastInstallTime = DateTime.Now;
                        LastInstallTimeTextBlock.Text = App.MUI.GetString("ID_AutoInstall_Time") + ": " + DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                        App.Action.InstallUpgradableComplete();
                    }
                }
            }
            else if (msg == 1524)
            {
                // Message 1524 starts a check only when no update runs and WorkingState is Idle;
                // it marks the run as an auto check, not an auto update.
                if (!UpdateWrapper.IsUpdating() && App.Action.WorkingState == WorkingStateMachine.Idle)
                {
                    App.Start.AutoCheck = true;
                    App.Start.AutoUpdate = false;
                    App.Action.StartCheck(false, true);
                }
            }
            else if (msg == 1624)
            {
                // Message 1624 has the same guard but sets the flags the other way round and
                // starts the automatic update.
                if (!UpdateWrapper.IsUpdating() && App.Action.WorkingState == WorkingStateMachine.Idle)
                {
                    App.Start.AutoCheck = false;
                    App.Start.AutoUpdate = true;
                    App.Action.StartAutoUpdate();
                }
            }
            else if (msg == WM_SHOWMAINWINDOW)
            {
                // wParam 0 hides the window; any other value shows it and lets Action resume any
                // pending dialogs.
                if (result == 0)
                {
                    Hide();
                }
                else
                {
                    Show();
                    App.Action.TryResumePowerDialog();
                    App.Action.TryResumeSpecial2Dialog();
                }
            }
            else if (msg == WM_SHUTDOWN)
            {
                App.QuitProcess();
            }
            else if (msg == WM_FORCECHECK)
            {
                // Unlike message 1524, this resets WorkingState to Idle unconditionally before
                // starting the check.
                App.Action.WorkingState = WorkingStateMachine.Idle;
                App.Action.StartCheck(false, true);
            }
            else if (msg == WM_POWERBROADCAST)
            {
                // On suspend, a visible window in Normal state is hidden; the icon timer is paused
                // whatever the window state. Resume restarts only the timer.
                if (result == PBT_APMSUSPEND)
                {
                    if (this.Visibility == System.Windows.Visibility.Visible && WindowState == System.Windows.WindowState.Normal)
                    {
                        Hide();
                    }
                    App.Action.PauseIconTimer();
                }
                else if (result == PBT_APMRESUMESUSPEND)
                {
                    App.Action.ResumeIconTimer();
                }
            }
            else
            {
                // Unrecognized messages return at once, skipping the error tail.
                return IntPtr.Zero;
            }

            // Failed results from any recognized message reach this point. Known codes map to
            // specific strings and all others to ID_ERROR_TIP.
            if (UpdateWrapper.Failed(result))
            {
                MUIString MUI = App.MUI;
                string errorMessage = "";
                switch (result)
                {
                    case 0x70001004:
                        errorMessage = MUI.GetString("ID_Error_Fail_Connect_Sever");
                        break;
                    case 0x70001001:
                        errorMessage = MUI.GetString("ID_Error_Insufficient_Buffer");
                        break;
                    case 0x70001006:
                        errorMessage = MUI.GetString("ID_Error_Incomplete_Update");
                        break;
                    case 0x70001011:
                        errorMessage = MUI.GetString("ID_Error_Diskfull");
                        break;
                    case 0x70001003:
                        errorMessage = MUI.GetString("ID_ERROR_WINFLASH");
                        break;
                    default:
                        errorMessage = MUI.GetString("ID_ERROR_TIP");
                        break;
                }

                // Returns to the no-update or idle working page based on the currently bound list,
                // leaving any running or checking page.
                UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
                if (ItemList.CriticalCount == 0 && ItemList.RecommendCount == 0)
                {
                    GoToNoUpdatePage();
                }
                else
                {
                    GoToWorkIdlePage();
                }

                // Code 0x70001013 still resets the page but shows no error window.
                if (result != 0x70001013)
                {
                    App.Action.ShowErrorWnd(errorMessage);
                }
            }

            // handled is never set, so WPF still processes every message after this hook.
            return IntPtr.Zero;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Re-enables the manual check button that message 1124 disables.
            CheckUpdateAtOnceButton.IsEnabled = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing only hides the window; the process keeps running until the shutdown message
            // calls QuitProcess.
            Hide();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void UpdateSettingButton_Click(object sender, RoutedEventArgs e)
        {
            SettingMgr Setting = ((App)Application.Current).Setting;

            // Each combo box index is the integer value of the stored enum, so item order in
            // LoadMUIString must follow the enum order.
            CriticalUpdateComboBox.SelectedIndex = (int)Setting.CriticalStrategy;
            RecommendedUpdateComboBox.SelectedIndex = (int)Setting.RecommendStrategy;
            CheckUpdateComboBox.SelectedIndex = (int)Setting.CheckItemFrequency;
            InstallDateComboBox.SelectedIndex = (int)Setting.UpdateItemFrequency;
            InstallTimeComboBox.SelectedIndex = (int)Setting.UpdateItemTimePoint;

            MainPageCanvas.Visibility = System.Windows.Visibility.Collapsed;
            UpdateSettingCanvas.Visibility = System.Windows.Visibility.Visible;
            UpdateListCanvas.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void MainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, hence the
            // check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).Action.StartCheck(true, true);
        }

        private void CancelInstallButton_Click(object sender, RoutedEventArgs e)
        {
            MUIString MUI = ((App)Application.Current).MUI;
            ActionMgr actionMgr = ((App)Application.Current).Action;

            string message = MUI.GetString("ID_CANCEL_CONFIRM");
            string caption = MUI.GetString("ID_Window_Title");
            // The update is cancelled only on an explicit Yes; No returns without changes.
            MessageBoxResult answer = MessageBox.Show(this, message, caption, MessageBoxButton.YesNo);
            if (answer == MessageBoxResult.No)
            {
                return;
            }

            if (answer == MessageBoxResult.Yes)
            {
                actionMgr.CancelUpdate();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            StartSelectedUpdate();
        }

        private void CancelSelectButton_Click(object sender, RoutedEventArgs e)
        {
            GoToWorkIdlePage();
        }

        private void UpdateListHyperlink_Click(object sender, RoutedEventArgs e)
        {
            GoToItemListPage();
        }

        public void CheckLogsHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, non-modal log window.
            LogWindow logWindow = new LogWindow();
            logWindow.Show();
        }

        private void CancelCheckButton_Click(object sender, RoutedEventArgs e)
        {
            App App = (App)Application.Current;
            // WorkingState is reset before CancelCheck, then the page is chosen from a freshly
            // fetched list that is not bound to the ListView.
            App.Action.WorkingState = WorkingStateMachine.Idle;
            App.Action.CancelCheck();

            UpgradableItemCollection ItemList = App.Action.GetUpgradableItems(false);
            if (ItemList.CriticalCount == 0 && ItemList.RecommendCount == 0)
            {
                GoToNoUpdatePage();
                return;
            }
            GoToWorkIdlePage();
        }

        private void InstallUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            StartSelectedUpdate();
        }

        private void StartSelectedUpdate()
        {
            App App = (App)Application.Current;
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
            // The update starts only when CheckSelfUpdateItem accepts the bound list; otherwise an
            // ID_ERROR_NEW_LIVEUPDATE box is shown and nothing starts.
            if (App.Action.CheckSelfUpdateItem(ItemList))
            {
                App.Action.StartUpdate();
                return;
            }

            string message = App.MUI.GetString("ID_ERROR_NEW_LIVEUPDATE");
            string caption = App.MUI.GetString("ID_Window_Title");
            MessageBox.Show(this, message, caption, MessageBoxButton.OK);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SettingMgr Setting = ((App)Application.Current).Setting;
            // Selected indexes are cast straight back to the enums, so the third entry of
            // CheckUpdateComboBox (index 2) stores CheckFrequency value 2.
            Setting.CriticalStrategy = (UpdateStrategy)CriticalUpdateComboBox.SelectedIndex;
            Setting.RecommendStrategy = (UpdateStrategy)RecommendedUpdateComboBox.SelectedIndex;
            Setting.CheckItemFrequency = (CheckFrequency)CheckUpdateComboBox.SelectedIndex;
            Setting.UpdateItemFrequency = (UpdateFrequency)InstallDateComboBox.SelectedIndex;
            Setting.UpdateItemTimePoint = (UpdateTimePoint)InstallTimeComboBox.SelectedIndex;

            // The task schedule is refreshed only after all five settings are stored.
            SystemHelp.SetTaskSchedule();

            ReturnToMainPage();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMainPage();
        }

        private void ReturnToMainPage()
        {
            // Applies the same rule as InitController: no items of either kind gives the no-update
            // page, otherwise the idle working page.
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
            if (ItemList.CriticalCount == 0 && ItemList.RecommendCount == 0)
            {
                GoToNoUpdatePage();
                return;
            }
            GoToWorkIdlePage();
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Only clicks on a real column header are handled; other original sources return at
            // once.
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }

            GridViewColumn column = header.Column;
            if (column != null)
            {
                string sortKey = "";
                MUIString MUI = ((App)Application.Current).MUI;
                // The column is identified by comparing its header text with the localized strings
                // set in LoadMUIString. The checkbox column matches none of them and passes an
                // empty key to SortBy.
                if (column.Header.ToString() == MUI.GetString("ID_UpdateList_Severity"))
                {
                    sortKey = "Severity";
                }
                else if (column.Header.ToString() == MUI.GetString("ID_UpdateList_Item"))
                {
                    sortKey = "Name";
                }
                else if (column.Header.ToString() == MUI.GetString("ID_UpdateList_Size"))
                {
                    sortKey = "Size";
                }

                ((UpgradableItemCollection)ItemListView.ItemsSource).SortBy(sortKey);
                // Refresh makes the ListView re-read the collection so the new order is displayed.
                ItemListView.Items.Refresh();
            }
        }

        private void MessageButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TitleListView_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            if (thumb == null)
            {
                return;
            }

            // The thumb's templated parent is the header being resized. A column dragged narrower
            // than ITEMLIST_MIN_WIDTH snaps back to that width.
            GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;
            if (header != null && header.Column.ActualWidth < Constants.ITEMLIST_MIN_WIDTH)
            {
                header.Column.Width = Constants.ITEMLIST_MIN_WIDTH;
            }
        }

        /// <summary>
        /// The header checkbox selects or clears every item through the collection rather than
        /// through the rows.
        /// </summary>
        private void TitleCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ((UpgradableItemCollection)ItemListView.ItemsSource).SelectAll();
        }

        private void TitleCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ((UpgradableItemCollection)ItemListView.ItemsSource).UnselectAll();
        }

        private void ItemListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MUIString MUI = ((App)Application.Current).MUI;
            UpgradableItemCollection ItemList = (UpgradableItemCollection)ItemListView.ItemsSource;
            if (ItemList == null)
            {
                return;
            }

            UpgradableItem item = null;
            for (int index = 0; index < ItemList.Count; index++)
            {
                item = ItemList[index];
                // The row marked white by the previous selection gets its normal color back:
                // RGB(57,134,158) when its Severity equals the localized critical string,
                // RGB(89,87,87) otherwise.
                if (item.FontColor == Brushes.White)
                {
                    if (item.Severity == MUI.GetString("ID_Severity_Column_Critical"))
                    {
                        item.FontColor = new SolidColorBrush(Color.FromRgb(57, 134, 158));
                    }
                    else
                    {
                        item.FontColor = new SolidColorBrush(Color.FromRgb(89, 87, 87));
                    }
                }
            }

            DetailStackPanel.Visibility = System.Windows.Visibility.Collapsed;

            // The range check covers SelectedIndex -1 after a rebind, which leaves the detail
            // panel collapsed.
            if (ItemListView.SelectedIndex >= 0 && ItemListView.SelectedIndex < ItemList.Count)
            {
                item = ItemList[ItemListView.SelectedIndex];
                item.FontColor = Brushes.White;

                DetailNameTextBlock.Text = item.Name;
                DetailVersionTextBlock.Text = MUI.GetString("ID_Version") + ":" + item.Version;
                // ReleaseTime is a count of seconds after Constants.ORIGINAL_DATETIME; a value of
                // 86400 gives a date one day later.
                DateTime releaseDate = Constants.ORIGINAL_DATETIME + new TimeSpan(0, 0, item.ReleaseTime);
                DetailDateTextBlock.Text = MUI.GetString("ID_Publish_Time") + ":" + releaseDate.ToString("yyyy/MM/dd");
                DetailDescriptionTextBlock.Text = item.Detail;
                DetailStackPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
