/*
 * Stores SwItem records in a file in the application's base directory and reads them back, passing
 * each record through unmanaged memory to turn it into or out of its marshaled bytes. A caller
 * opens an instance with a FileMode, then writes with RecordItems, or reads with GetItemCount
 * followed by RestoreItems. It must call Complete to close the stream. DeleteFile is static and
 * needs no open instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using LiveUpdate.Interop;

namespace LiveUpdate.Utility
{
    /// <summary>
    /// Keeps the items of the last check between runs, in a file beside the exe that holds each
    /// SwItem in its native layout, one after another.
    /// </summary>
    public class ItemRestore
    {
        private const string FILE_NAME = "UpgradableItems.dat";
        /// <summary>
        /// Every record takes exactly this many bytes, which is what lets GetItemCount divide the
        /// file length.
        /// </summary>
        private static readonly int ITEM_SIZE = Marshal.SizeOf(typeof(SwItem));

        private FileStream m_stream;

        private static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME); }
        }

        public ItemRestore(FileMode mode)
        {
            m_stream = new FileStream(FilePath, mode);
        }

        public int GetItemCount()
        {
            // Integer division ignores a trailing partial record, so a file of 2.5 records counts
            // as 2.
            return (int)(m_stream.Length / ITEM_SIZE);
        }

        /// <summary>
        /// Reads count items from the start of the file; false when the file holds fewer.
        /// </summary>
        public bool RestoreItems(ref SwItem[] items, int count)
        {
            // The array is replaced even when the method returns false, and in that case only the
            // slots read before the short read are filled.
            items = new SwItem[count];
            byte[] buffer = new byte[ITEM_SIZE];
            IntPtr ptr = Marshal.AllocHGlobal(ITEM_SIZE);
            try
            {
                // Reading starts at the first record whatever the stream position is.
                m_stream.Seek(0, SeekOrigin.Begin);
                for (int i = 0; i < count; i++)
                {
                    if (m_stream.Read(buffer, 0, ITEM_SIZE) != ITEM_SIZE)
                    {
                        return false;
                    }
                    // PtrToStructure reads only from unmanaged memory, so the file bytes are
                    // copied there first.
                    Marshal.Copy(buffer, 0, ptr, ITEM_SIZE);
                    items[i] = (SwItem)Marshal.PtrToStructure(ptr, typeof(SwItem));
                }
            }
            finally
            {
                // Freed in finally, so the block is released on the early return and on exceptions
                // too.
                Marshal.FreeHGlobal(ptr);
            }
            return true;
        }

        public void RecordItems(SwItem[] items, int count)
        {
            byte[] buffer = new byte[ITEM_SIZE];
            IntPtr ptr = Marshal.AllocHGlobal(ITEM_SIZE);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    Marshal.StructureToPtr(items[i], ptr, false);
                    Marshal.Copy(ptr, buffer, 0, ITEM_SIZE);
                    m_stream.Write(buffer, 0, ITEM_SIZE);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public void Complete()
        {
            // Closes the file, so a later instance can open the same file.
            m_stream.Close();
        }

        public static void DeleteFile()
        {
            File.Delete(FilePath);
        }
    }
}
