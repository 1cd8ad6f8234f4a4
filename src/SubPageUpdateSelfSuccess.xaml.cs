using System.Windows;
using System.Windows.Controls;
using Global = LiveUpdate.Resource.Global;

namespace LiveUpdate
{
    public partial class SubPageUpdateSelfSuccess : Page
    {
        public SubPageUpdateSelfSuccess()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SubPageUpdateSelfSuccess_Loaded);
        }

        /// <summary>
        /// Unlike the other pages, this handler has no try block: a stored object that is not an
        /// ImageButton makes the as cast give null and the IsEnabled line throw.
        /// </summary>
        void SubPageUpdateSelfSuccess_Loaded(object sender, RoutedEventArgs e)
        {
            #region Exit按鈕啟用
            if (Application.Current.Properties["ExitButton"] != null)
            {
                ObroDor.SYSAZA.Controls.ImageButton StopScanButton = Application.Current.Properties["ExitButton"] as ObroDor.SYSAZA.Controls.ImageButton;
                StopScanButton.IsEnabled = true;
            }
            #endregion

            // The flag is raised each time this page loads and is only stored in Global.Global
            // here.
            Global.Global.RestartLiveUpdateFlag = true;
        }
    }
}
