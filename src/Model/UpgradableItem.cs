/*
 * Holds one update row for data binding. Severity, Version, Size, Detail, Name, ReleaseTime and
 * FontColor raise PropertyChanged when set to a different value, so the view follows changes to
 * them. The constructor fills the backing fields directly, so creating an item notifies nothing.
 * The row's CheckBox is kept as an ordinary object reference.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;

namespace LiveUpdate.Model
{
    /// <summary>
    /// Compares values with ==, so strings match by content and the Brush by reference.
    /// </summary>
    public class UpgradableItem : INotifyPropertyChanged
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

        /// <summary>
        /// Plain auto-property with no notification, so replacing the CheckBox after binding does
        /// not update the view. IsSelf below behaves the same way.
        /// </summary>
        public CheckBox Selected { get; set; }

        /// <summary>
        /// True for the item that updates this program itself.
        /// </summary>
        public bool IsSelf { get; set; }

        private string severity;
        public string Severity
        {
            get { return severity; }
            set
            {
                // Setting the same string again returns before notifying, despite the indentation
                // below.
                if (severity == value)
                return;
                    severity = value;
                    Notify("Severity");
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

        private string size;
        /// <summary>
        /// Stored as display text; UpgradableItemCollection.SortBy parses it back into bytes when
        /// sorting by size.
        /// </summary>
        public string Size
        {
            get { return size; }
            set
            {
                if (size == value)
                    return;
                size = value;
                Notify("Size");
            }
        }

        private string detail;
        public string Detail
        {
            get { return detail; }
            set
            {
                if (detail == value)
                    return;
                detail = value;
                Notify("Detail");
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;
                name = value;
                Notify("Name");
            }
        }

        /// <summary>
        /// Stored as the integer passed in, with no conversion.
        /// </summary>
        private int releaseTime;
        public int ReleaseTime
        {
            get { return releaseTime; }
            set
            {
                if (releaseTime == value)
                    return;
                releaseTime = value;
                Notify("ReleaseTime");
            }
        }
     
        private Brush fontColor;
        public Brush FontColor
        {
            get { return fontColor; }
            set
            {
                // A new Brush with the same color is a different reference, so setting one still
                // notifies.
                if (fontColor == value)
                    return;
                fontColor = value;
                Notify("FontColor");
            }
        }

        /// <summary>
        /// The CheckBox passed in is kept by reference in Selected, so later changes to that box
        /// are seen through this row.
        /// </summary>
        public UpgradableItem(CheckBox selected, string severityValue, bool isSelf, string versionValue, 
                          string sizeValue, string detailValue, string nameValue, int releaseTimeValue,
                         Brush fontColorValue)
        {
            Selected = selected;
            severity = severityValue;
            IsSelf = isSelf;
            version = versionValue;
            size = sizeValue;
            detail = detailValue;
            name = nameValue;
            releaseTime = releaseTimeValue;
            fontColor = fontColorValue;
        }
    }
}
