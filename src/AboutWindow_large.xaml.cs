/*
 * Shows a version label in a window centered on a visible parent or else on the screen.
 * Deactivation plays the FadeOut storyboard and closes the window once it ends; a mouse-up hands
 * focus back to the owner, or starts the fade itself when there is none.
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
    public partial class AboutWindow_large : Window
    {
        public AboutWindow_large(Window parentWindow)
        {
            InitializeComponent();
            // A hidden parent is not made Owner, which leaves Owner null for OnMouseUp.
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

        private void OnDeactivated(object sender, EventArgs e)
        {
            Storyboard storyboard = (Storyboard)this.FindResource("FadeOut");
            // Closing waits for the fade to finish.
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
