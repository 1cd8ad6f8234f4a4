/*
 * Shows the privacy notice, built from localized strings, and requires the user to acknowledge it.
 * The accept button is enabled once the reader scrolls to the bottom, or as soon as the window
 * loads if the text fits without scrolling. Accepting clears Setting.IsFirstRun, calls
 * UpdateWrapper.LogGDPR and closes the window. Any close clears App.PP, so Special2PostponeDlg
 * creates a new instance the next time it needs one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LiveUpdate.Interop;
using LiveUpdate.Utility;
using System.Diagnostics;

namespace LiveUpdate.View
{
    /// <summary>
    /// PPNotify.xaml 的互動邏輯
    /// </summary>
    public partial class PPNotify : Window
    {
        public PPNotify()
        {
            InitializeComponent();
            LoadMUIString();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If no vertical scroll bar is shown, the user cannot scroll to a bottom, so
            // acceptance is allowed at once; otherwise it waits for ContentScroll_ScrollChanged.
            PPUnderstood.IsEnabled = (ContentScroll.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Visible);
        }

        private void LoadMUIString()
        {
            MUIString mui = (Application.Current as App).MUI;
            PPTitle.Text =              mui.GetString("ID_PP_TITLE");
            PPSubTitle.Text =           mui.GetString("ID_PP_SUB_TITLE");

            // Two LineBreaks in a row leave a blank line between blocks, while a single one keeps
            // parts 2 and 3, and parts 4 and 5, on consecutive lines.
            PPContent.Inlines.Add(new Run{Text = mui.GetString("ID_PP_CONTENT_1")});
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new Run{Text = mui.GetString("ID_PP_CONTENT_2")});
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new Run{Text = mui.GetString("ID_PP_CONTENT_3")});
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new Run{Text = mui.GetString("ID_PP_CONTENT_4")});
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new Run{Text = mui.GetString("ID_PP_CONTENT_5")});
            PPContent.Inlines.Add(new LineBreak());
            PPContent.Inlines.Add(new LineBreak());
            // The trailing space here and the leading space in part 7 keep the link text apart
            // from the sentences around it.
            PPContent.Inlines.Add(new Run{Text = mui.GetString("ID_PP_CONTENT_6") + " "});
            
            Hyperlink _hyPpLink = new Hyperlink(new Run() { Text = mui.GetString("ID_PP_HYLINK") });
            _hyPpLink.NavigateUri = new Uri("https://www.briveria.com/Terms_of_Use_Notice_Privacy_Policy/Privacy_Policy/");
            // A Hyperlink outside a navigation host does not open NavigateUri by itself, so this
            // handler opens it.
            _hyPpLink.Click += PpLink_Click;
            PPContent.Inlines.Add(_hyPpLink);
            
            PPContent.Inlines.Add(new Run{Text = " " + mui.GetString("ID_PP_CONTENT_7")});
            PPUnderstood.Content =      mui.GetString("ID_UNDERSTAND");
        }

        private void PpLink_Click(object sender, RoutedEventArgs e)
        {
            // Starts a process with the link's absolute URI as its target, taken from the clicked
            // Hyperlink.
            ProcessStartInfo _info = new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri);
            Process.Start(_info);
        }

        private void PPUnderstood_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).Setting.IsFirstRun = false;
            // IsFirstRun is already false before this call, so the first-run flag is cleared even
            // if logging throws.
            UpdateWrapper.LogGDPR();                                                                             
            (Application.Current as App).PP = null;
            // Closing also runs OnClosed, which clears App.PP a second time.
            Close();
        }

        private void ContentScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Enables accepting only once the bottom is reached. With display scaling the offset
            // can stop a fraction of a pixel short of the extent, so within one pixel counts.
            // Once enabled it is never disabled again.
            if (e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight - 1)
            {
                PPUnderstood.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clearing PP on every close, however the window was closed, keeps App from holding a
        /// closed window that could not be shown again.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            (Application.Current as App).PP = null;
            base.OnClosed(e);
        }
    }
}
