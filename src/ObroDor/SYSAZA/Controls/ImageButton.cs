/*
 * A WPF Button whose mouse or touch entry switches off manipulation processing on the button, and
 * which carries three string dependency properties for background image paths. The properties are
 * stored with no default value or change callback, so setting them does nothing in this class
 * beyond storing the string.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ObroDor.SYSAZA.Controls
{
    public class ImageButton : Button
    {
        public ImageButton()
        {
            // Both handlers set the same flag, so whichever input device reaches the button first
            // turns off manipulation events for it; nothing here sets the flag back to true.
            this.TouchEnter += new System.EventHandler<System.Windows.Input.TouchEventArgs>(ISButton_TouchEnter);
            this.MouseEnter += new MouseEventHandler(ISButton_MouseEnter);
        }

        #region Touch 

        /// <summary>
        /// Mouse entry is handled too, so a button first reached by the mouse ends up in the same
        /// state as one first touched.
        /// </summary>
        void ISButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.IsManipulationEnabled = false;
        }

        void ISButton_TouchEnter(object sender, TouchEventArgs e)
        {
            this.IsManipulationEnabled = false;
        }
        #endregion



        public string BgPImage
        {
            get { return (string)GetValue(BgPImageProperty); }
            set { SetValue(BgPImageProperty, value); }
        }

        public string BgOImage
        {
            get { return (string)GetValue(BgOImageProperty); }
            set { SetValue(BgOImageProperty, value); }
        }

        public string BgNImage
        {
            get { return (string)GetValue(BgNImageProperty); }
            set { SetValue(BgNImageProperty, value); }
        }

        /// <summary>
        /// Registered without property metadata, so each of these three properties reads as null
        /// until a value is set.
        /// </summary>
        static readonly DependencyProperty BgPImageProperty = DependencyProperty.Register("BgPImage", typeof(string), typeof(ImageButton));
        static readonly DependencyProperty BgOImageProperty = DependencyProperty.Register("BgOImage", typeof(string), typeof(ImageButton));
        static readonly DependencyProperty BgNImageProperty = DependencyProperty.Register("BgNImage", typeof(string), typeof(ImageButton));
    }
}
