/*
 * Round-trips two items through the file. The test writes them with FileMode.Create, reopens the
 * file with OpenOrCreate and restores as many items as the file length gives. It checks that
 * string, byte, int array and bool fields survive marshaling. It then deletes the file and checks
 * that a fresh OpenOrCreate yields zero items.
 */
using System.IO;
using LiveUpdate.Interop;
using LiveUpdate.Utility;
using Xunit;

namespace LiveUpdate.Tests
{
    public class ItemRestoreTests
    {
        private static SwItem MakeItem(int index, string name, byte severity)
        {
            SwItem item = new SwItem();
            item.index = index;
            item.name = name;
            item.severity = severity;
            item.version = "1.0." + index;
            item.title = "BRIVERIA Live Update";
            item.size = 2048;
            // The arrays are filled in so the structure can be marshaled. dependence[0] is index +
            // 1, which gives 2 for the first item.
            item.dependence = new int[UpdateConstants.DEF_MAX_DEPENDENCE];
            item.dependence[0] = index + 1;
            item.hwInfo = new STR[128];
            item.isSpecial2 = true;
            return item;
        }

        [Fact]
        public void RecordedItemsComeBackAndDeleteLeavesNone()
        {
            SwItem[] items = { MakeItem(1, "BIOS", 1), MakeItem(2, "Audio Driver", 0) };
            ItemRestore writer = new ItemRestore(FileMode.Create);
            writer.RecordItems(items, items.Length);
            // The writer must be closed before the reader opens the same file.
            writer.Complete();

            ItemRestore reader = new ItemRestore(FileMode.OpenOrCreate);
            SwItem[] restored = null;
            Assert.True(reader.RestoreItems(ref restored, reader.GetItemCount()));
            reader.Complete();

            Assert.Equal(2, restored.Length);
            Assert.Equal("Audio Driver", restored[1].name);
            Assert.Equal("1.0.2", restored[1].version);
            Assert.Equal(1, restored[0].severity);
            Assert.Equal(2, restored[0].dependence[0]);
            Assert.True(restored[1].isSpecial2);

            ItemRestore.DeleteFile();
            // After the delete, OpenOrCreate makes an empty file, which is why the count is 0 and
            // why DeleteFile is called once more.
            ItemRestore empty = new ItemRestore(FileMode.OpenOrCreate);
            Assert.Equal(0, empty.GetItemCount());
            empty.Complete();
            ItemRestore.DeleteFile();
        }
    }
}
