/*
 * Checks that DataStorage writes a table into a workbook file and appends text lines to a UTF-16
 * file, waiting for each save before reading the file back.
 */
using System.Data;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using BatteryView;
using Xunit;

namespace Tests
{
    public class DataStorageTests
    {
        [Fact]
        public void SaveDataTabletoExcelWritesTheSheetThroughExcel()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Cell");
            table.Columns.Add("Volt");
            table.Rows.Add("1", "3.301");
            table.Rows.Add("2", "3.298");
            string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".xlsx");

            new DataStorage().SaveDataTabletoExcel("Scan", table, path, null);

            string text = null;
            // The save finishes after the call returns, so the file is read every 100 ms for up to
            // ten seconds until the last value appears. A missing or busy file just means another
            // try.
            for (int i = 0; i < 100 && (text == null || !text.Contains("3.298")); i++)
            {
                Thread.Sleep(100);
                try { text = File.ReadAllText(path); } catch (IOException) { }
            }
            // Sheet1 is the empty sheet each new workbook starts with. With no cells it writes
            // only its name, after Scan, which Sheets.Add put in front.
            Assert.Equal("Scan\nCell\tVolt\n1\t3.301\n2\t3.298\nSheet1\n", text.Replace("\r\n", "\n"));
            File.Delete(path);
        }

        [Fact]
        public void SaveTextDataAppendsUtf16Lines()
        {
            string path = Path.GetTempFileName();
            // Removing the empty temp file lets the first save create it, so the file's opening
            // bytes can be checked.
            File.Delete(path);
            DataStorage storage = new DataStorage();

            storage.SaveTextData("first", path, null);
            storage.WaitSaveTextDataComplete();
            storage.SaveTextData("second", path, null);
            storage.WaitSaveTextDataComplete();
            // Saves started one right after another neither collide nor change places.
            string[] more = Enumerable.Range(1, 8).Select(i => "line " + i).ToArray();
            foreach (string line in more)
            {
                storage.SaveTextData(line, path, null);
            }
            storage.WaitSaveTextDataComplete();

            // FF FE is the UTF-16 little-endian byte-order mark, followed by 'f' as two bytes.
            Assert.Equal(new byte[] { 0xFF, 0xFE, (byte)'f', 0 }, File.ReadAllBytes(path).Take(4));
            Assert.Equal(new[] { "first", "second" }.Concat(more).Concat(new[] { "" }),
                File.ReadAllText(path, Encoding.Unicode).Replace("\uFEFF", "").Replace("\r\n", "\n").Split('\n'));
            File.Delete(path);
        }
    }
}
