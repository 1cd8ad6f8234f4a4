/*
 * Shows a version label in a window centered on a visible parent or else on the screen, and at one
 * DpiRate value moves that label to a fixed top offset. Deactivation plays the FadeOut storyboard
 * and closes the window when it ends; a mouse-up returns focus to the owner, or fades directly
 * when there is none.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LiveUpdate
{
    using Interop;
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow_middle : Window
    {
        public AboutWindow_middle(Window parentWindow)
        {
            InitializeComponent();
            // A DpiRate of 2/3 gives 144 × 2/3 = 96, the one rate that moves the label; the test
            // is exact equality.
            if (((App)Application.Current).DpiRate*144 == 96)
            AdjustPosition();
            if (parentWindow.IsVisible)
            {
                this.Owner = parentWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            this.VersionLabel.Content = "Ver" + UpdateWrapper.GetVersionString();
        }

        private void AdjustPosition()
        {
            Canvas.SetTop(VersionLabel, 450.0);
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            Storyboard storyboard = (Storyboard)this.FindResource("FadeOut");
            storyboard.Completed += new EventHandler(fadeOutCompleted);
            this.BeginStoryboard(storyboard);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Activate();
            }
            else
                OnDeactivated(sender, e);
        }

        private void fadeOutCompleted(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
