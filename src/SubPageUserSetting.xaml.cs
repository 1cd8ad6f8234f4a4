/*
 * Runs the LiveUpdate settings page. It loads the automatic-check choice from two registry values
 * under HKEY_LOCAL_MACHINE into a radio pair and an interval combo box, and shows the installed
 * LiveUpdate version. Pressing Done writes the choice back and returns to the main page. The
 * self-update path picks the newest LiveUpdate entry from the update list in
 * Application.Current.Properties, copies the program folder with a renamed executable, hands the
 * entry's ID to InstallPackage.SetUp and shuts the application down. ComboItemSourceArray supplies
 * the three intervals, UpdateType 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using LiveUpdate.Resource.Manipulation;
using LiveUpdate.Resource.Global;
using LiveUpdate.Resource.ImportDll;
using LiveUpdate.Resource.DataStructures;

namespace LiveUpdate
{
    /// <summary>
    /// Interaction logic for SubPageUserSetting.xaml
    /// </summary>
    public partial class SubPageUserSetting : Page
    {
        /// <summary>
        /// Filled from Application.Current.Properties["UpdateList"] by SelfLiveUpdate and scanned
        /// there for LiveUpdate entries.
        /// </summary>
        private List<UpdateItemInfo> UpdateList = new List<UpdateItemInfo>();
        private String CurrentPath;
        private String DownloadFullPath;
        /// <summary>
        /// Set by SelfLiveUpdate to the SelfLiveUpdate folder under the current directory, with a
        /// trailing backslash; UpdateBtnClick passes it to SetUp after that call.
        /// </summary>
        private String DestPath;
        private String DownloadFileName;

        public SubPageUserSetting()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SubPageUserSetting_Loaded);
        }

        private void SubPageUserSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow MainPage = Application.Current.MainWindow as MainWindow;
                MainPage.MainWindowBackground.ImageSource = new BitmapImage(new Uri("pack://application:,,,/UIImageResource;Component/Images/live_bg2.png", UriKind.RelativeOrAbsolute));
                MainPage.MainWindowBackground.Rect = new Rect(0, 0, 987, 653);
                // An exception escaping here stops InitAutomaticUpdates from running; the catch
                // only logs it.
                DisplayVersion();

                InitAutomaticUpdates();
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Initialize the group of automatic radio buttons in the live update Settings page.
        /// One can only choose a time interval of either daily, weekly, or monthly, or they can “Never” check for live updates.
        /// </summary>
        private void InitAutomaticUpdates()
        {
            AccessRegistry Access = new AccessRegistry();
            bool UpdateTypeInReg = Access.IsRegeditKeyValueExit(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType");
            bool NeedCheckUpdateInReg = Access.IsRegeditKeyValueExit(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate");

            // If either value is missing, the page shows defaults: the first interval is selected
            // and automatic checking is chosen, and the combo box's enabled state is not changed
            // here.
            if (!UpdateTypeInReg || !NeedCheckUpdateInReg)
            {
                m_WeatherUpdateCombo.SelectedIndex = 0;
                RadioAuto.IsChecked = true;
                RadioNever.IsChecked = false;
                return;
            }

            int updateType = Convert.ToInt32(Access.ReadRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType"));
            int needCheckUpdate = Convert.ToInt32(Access.ReadRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate"));
            // Trace: NeedCheckUpdate 1 with UpdateType 2 selects index 1, checks Auto and enables
            // the combo; NeedCheckUpdate 0 with UpdateType 3 still selects index 2 but checks
            // Never and disables the combo.
            if (needCheckUpdate == 1)
            {
                if (updateType == 1 || updateType == 2 || updateType == 3)
                {
                    // ComboItemSourceArray adds UpdateType 1, 2 and 3 in that order, so index
                    // updateType - 1 holds the matching entry there.
                    m_WeatherUpdateCombo.SelectedIndex = updateType - 1;
                    m_WeatherUpdateCombo.IsEnabled = true;
                    RadioAuto.IsChecked = true;
                    RadioNever.IsChecked = false;
                }
                else
                {
                    m_WeatherUpdateCombo.SelectedIndex = updateType - 1;
                    m_WeatherUpdateCombo.IsEnabled = false;
                    RadioAuto.IsChecked = false;
                    RadioNever.IsChecked = true;
                }
            }
            else
            {
                m_WeatherUpdateCombo.SelectedIndex = updateType - 1;
                m_WeatherUpdateCombo.IsEnabled = false;
                RadioAuto.IsChecked = false;
                RadioNever.IsChecked = true;
            }
        }

        private void DisplayVersion()
        {
            // The call below fills this 32-character buffer, whose text is then trimmed and
            // parsed as a Version.
            System.Text.StringBuilder libFuncVersion = new System.Text.StringBuilder(32);

            // When no newer LiveUpdate is flagged, only Done is enabled; when one is, Update is
            // enabled and Done is disabled.
            if (!Global.LiveUpdateNewVersion)
            {
                UpdateBtn.IsEnabled = false;
                DoneButton.IsEnabled = true;
                UpdateText.Text = Application.Current.Resources["LiveUpdateLastestVersion"].ToString();
            }
            else
            {
                UpdateBtn.IsEnabled = true;
                DoneButton.IsEnabled = false;
                UpdateText.Text = Application.Current.Resources["LiveUpdateNewVersion"].ToString();
            }

            try
            {
                Enumeration.Run();
                Enumeration.GetItemVersion("LiveUpdate", libFuncVersion);
                // Version parsing throws on text that is not two to four dot-separated numbers;
                // the catch then logs it and VersionText keeps its previous text.
                Version version = new Version(libFuncVersion.ToString().Trim());
                this.VersionText.Text = Application.Current.Resources["LiveUpdateVersionKey"].ToString() + " " + version;
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message);
            }
        }
        
        private void UserSettingDoneBtnClick(object sender, RoutedEventArgs e)
        {
            AccessRegistry Access = new AccessRegistry();
            try
            {
                // Both radio states are checked together; if neither combination holds, no
                // registry value is written but the page still navigates back.
                if (RadioAuto.IsChecked == true && RadioNever.IsChecked == false)
                {
                    Access.WriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate", 1, RegistryValueKind.DWord);
                    if (m_WeatherUpdateCombo.SelectedIndex != -1)
                    {
                        // SelectedValue is written as a DWord, so it must convert to a 32-bit
                        // integer; otherwise the write throws and the catch logs it.
                        Access.WriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType", m_WeatherUpdateCombo.SelectedValue, RegistryValueKind.DWord);
                    }
                }
                else if (RadioAuto.IsChecked == false && RadioNever.IsChecked == true)
                {
                    Access.WriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "NeedCheckUpdate", 0, RegistryValueKind.DWord);
                    // The interval is saved even when Never is chosen, so InitAutomaticUpdates can
                    // show it in the disabled combo on the next load.
                    if (m_WeatherUpdateCombo.SelectedIndex != -1)
                    {
                        Access.WriteRegistry(Registry.LocalMachine, "SOFTWARE\\BRIVERIA\\LiveUpdate", "UpdateType", m_WeatherUpdateCombo.SelectedValue, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message);
            }

            // Navigation sits outside the try, so it runs after a failed registry write too; it
            // loads a new main page into the main window's MainFrame.
            MainWindow MainPage = Application.Current.MainWindow as MainWindow;
            MainPage.MainFrame.NavigationService.Navigate(new Uri("pack://application:,,,/XAML/LiveUpdateMainPage.xaml"));
        }

        // LiveUpdate Self Update
        private void UpdateBtnClick(object sender, RoutedEventArgs e)
        {
            // SelfLiveUpdate also sets DestPath, which SetUp uses below; a null result means no
            // LiveUpdate entry was found or an error was logged.
            DownloadFileName = SelfLiveUpdate();
            InstallPackage Package = new InstallPackage();
            if (DownloadFileName != null)
            {
                // Setup is pointed at the renamed executable copy in DestPath, with "Self "
                // followed by the chosen entry's ID as its argument text.
                Package.SetUp(DestPath, "BRIVERIALiveUpdateSelfUpdate.exe", "Self " + DownloadFileName, false);
            }
            else
            {
                Logger.WriteLog("LiveUpdate is at the new version");
            }
            // The application shuts down whether or not setup was started.
            Application.Current.Shutdown();
        }

        private string SelfLiveUpdate()
        {
            try
            {
                string DownloadFileName = string.Empty;
                // When the list is absent, the method returns null before creating any folder or
                // copying anything.
                if (Application.Current.Properties["UpdateList"] != null)
                {
                    UpdateList = Application.Current.Properties["UpdateList"] as List<UpdateItemInfo>;
                }
                else
                {
                    Logger.WriteLog("SelfLiveUpdate: Application.Current.Properties[UpdateList] == null");
                    return null;
                }

                // Both folders are built from the process's current directory, each ending with a
                // backslash so file names can be appended directly.
                CurrentPath = System.Environment.CurrentDirectory;
                DownloadFullPath = CurrentPath + "\\Download\\";
                DestPath = CurrentPath + "\\SelfLiveUpdate\\";

                if (!System.IO.Directory.Exists(DownloadFullPath))
                {
                    System.IO.Directory.CreateDirectory(DownloadFullPath);
                }
                if (!System.IO.Directory.Exists(DestPath))
                {
                    System.IO.Directory.CreateDirectory(DestPath);
                }

                UpdateItemInfo tempInfo;
                int i;
                //Set default version
                Version LastestVersion = new Version("0.0.0.0");
                for (i = 0; i < UpdateList.Count; i++)
                {
                    tempInfo = new UpdateItemInfo();
                    tempInfo = UpdateList[i];
                    if (tempInfo.m_Name.ToUpper() == "LIVEUPDATE")
                    {
                        Version ItemVersion = new Version(tempInfo.m_Version);
                        if (LastestVersion < ItemVersion)
                        {
                            LastestVersion = ItemVersion;
                            DownloadFileName = tempInfo.m_ID;
                        }
                    }
                }
                // The folder copy and the renamed copy of LiveUpdate.exe are made before the
                // result is checked, so they happen even when no LiveUpdate entry was found.
                CommonOperation Operation = new CommonOperation();
                Operation.CopyFolder(CurrentPath, DestPath);
                Operation.CopyFile(DestPath + "LiveUpdate.exe", DestPath + "BRIVERIALiveUpdateSelfUpdate.exe");

                // An empty result is turned into null, which is what UpdateBtnClick tests for.
                if (DownloadFileName == string.Empty)
                {
                    return null;
                }
                return DownloadFileName;
            }
            catch (Exception e)
            {
                Logger.WriteLog(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Use the RadioBtn to select the mode.One can only choose a time interval of either daily, 
        /// weekly, or monthly, or they can “Never” check for live updates.
        /// If choose "Never", the second ComboxBox cannot be selected.
        /// If choose "Auto", the second ComboxBox can be selected.
        /// </summary>
        private void RadioAutoClick(object sender, RoutedEventArgs e)
        {
            m_WeatherUpdateCombo.IsEnabled = true;
        }

        private void RadioNeverClick(object sender, RoutedEventArgs e)
        {
            // Only the combo box state changes; nothing is saved until Done is pressed.
            m_WeatherUpdateCombo.IsEnabled = false;
        }
    }

    /// <summary> 
    /// Provides combox box item.
    /// </summary> 
    public class ComboItemSource
    {
        /// <summary>
        /// Display text for one interval choice, taken from application resources.
        /// </summary>
        public string UpdateInterval { get; set; }
        /// <summary>
        /// Numeric interval code, 1, 2 or 3 in ComboItemSourceArray, matching the UpdateType values
        /// InitAutomaticUpdates reads from the registry.
        /// </summary>
        public int UpdateType { get; set; }
    }

    public class ComboItemSourceArray : System.Collections.ObjectModel.ObservableCollection<ComboItemSource>
    {
        /// <summary>
        /// Each display string is read from Application.Current.Resources at construction, so the
        /// three interval keys must exist there; otherwise ToString is called on a missing entry
        /// and throws.
        /// </summary>
        public ComboItemSourceArray()
        {
            ComboItemSource ComboDay = new ComboItemSource() { UpdateType = 1, UpdateInterval = Application.Current.Resources["OnceADayKey"].ToString() };
            Add(ComboDay);
            ComboItemSource ComboWeek = new ComboItemSource() { UpdateType = 2, UpdateInterval = Application.Current.Resources["OnceAWeekKey"].ToString() };
            Add(ComboWeek);
            ComboItemSource ComboMonth = new ComboItemSource() { UpdateType = 3, UpdateInterval = Application.Current.Resources["OnceAMonthKey"].ToString() };
            Add(ComboMonth);
        }
    }

}
