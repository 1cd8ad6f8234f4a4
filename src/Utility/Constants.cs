using System;

namespace LiveUpdate.Utility
{
    public static class Constants
    {
        /// <summary>
        /// Milliseconds to wait before a dialog is offered again while a Metro or full-screen
        /// app is in front.
        /// </summary>
        public const double INTERVAL_FOR_METRO = 60 * 1000;

        /// <summary>
        /// Smallest widths a column of the item list or the log list may be dragged to.
        /// </summary>
        public const int ITEMLIST_MIN_WIDTH = 25;
        public const int LOGLIST_MIN_WIDTH = 25;

        /// <summary>
        /// The engine's times are seconds after this UTC moment.
        /// </summary>
        public static readonly DateTime ORIGINAL_DATETIME = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    public static class DataConvertHelp
    {
        /// <summary>
        /// Picks the largest unit that keeps the value at least 1: 512 gives "512 bytes", 1536
        /// gives "1.50 kb", 3145728 gives "3.00 mb". The number uses the current culture's decimal
        /// separator.
        /// </summary>
        public static string GetFormatSize(int size)
        {
            if (size < 1024)
            {
                return String.Format("{0} bytes", size);
            }
            else if (size < 1048576)
            {
                return String.Format("{0:F2} kb", size / 1024.0);
            }
            else
            {
                return String.Format("{0:F2} mb", (size / 1024.0) / 1024.0);
            }
        }
    }
}
