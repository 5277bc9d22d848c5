/*
 * Checks XModemData.Fill, which cuts a binary file into XModem frames. When a board and device are
 * given, Fill first checks the file's board info and version against the loaded update config. A
 * refused file leaves the frame list empty, and errinfo gets the reason.
 */
using System.IO;
using System.Linq;
using BatteryView.Utilities;
using Ralnovex.Battery;
using Xunit;

namespace Tests
{
    public class XModemDataTests
    {
        [Fact]
        public void FillCutsTheFileIntoNumberedCheckedPaddedFrames()
        {
            // 256 * 128 + 1 = 32769 bytes, which is 256 full 128-byte blocks plus one byte, so 257
            // frames.
            byte[] data = Enumerable.Range(0, 256 * 128 + 1).Select(i => (byte)(i * 7 + 1)).ToArray();
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            XModemData xd = new XModemData();
            string errinfo = string.Empty;

            Assert.True(xd.Fill(path, null, null, ref errinfo));

            Assert.Equal(257, xd.Xmodem.Count);
            byte[] first = xd.Xmodem[0].Frame;
            // A frame is 0x01, the block number and its complement (1 and 254), then 128 data
            // bytes and the low byte of their sum.
            Assert.Equal(new byte[] { 0x01, 1, 254 }.Concat(data.Take(128)).Concat(new[] { (byte)data.Take(128).Sum(b => (int)b) }), first);
            // The 256th frame's number wraps to 0 with complement 255, and the next frame wraps
            // back to 1.
            Assert.Equal(new byte[] { 0x01, 0, 255 }, xd.Xmodem[255].Frame.Take(3));
            byte[] last = xd.Xmodem[256].Frame;
            // A short last block is padded to 128 bytes with 0x1A, and the padding counts in its
            // checksum.
            Assert.Equal(new byte[] { 0x01, 1, 254, data.Last() }.Concat(Enumerable.Repeat((byte)0x1A, 127)), last.Take(131));
            Assert.Equal((byte)(data.Last() + 127 * 0x1A), last[131]);
            File.Delete(path);
        }

        [Fact]
        public void FillWithABoardRefusesAFileThatDoesNotFit()
        {
            TestFiles.LoadUpdateConfig("DevBoardBinPair=\"DevA#B1#GREATEREQUAL1.2#INFO-A\"");
            string fits = TestFiles.MakeBin("INFO-A", 1, 2, 2000);
            string otherInfo = TestFiles.MakeBin("INFO-X", 1, 2, 2000);
            string oldVersion = TestFiles.MakeBin("INFO-A", 1, 1, 2000);
            string errinfo = string.Empty;

            Assert.True(new XModemData().Fill(fits, "B1", "DevA", ref errinfo));
            Assert.Equal("INFO-A", UpdateInfo.BinBoardInfo);
            // Version parts 1 and 2 combine to 0x0102.
            Assert.Equal(0x0102, UpdateInfo.BinVersion);

            XModemData refused = new XModemData();
            Assert.False(refused.Fill(otherInfo, "B1", "DevA", ref errinfo));
            Assert.Contains("INFO-X", errinfo);
            Assert.Empty(refused.Xmodem);
            Assert.False(new XModemData().Fill(oldVersion, "B1", "DevA", ref errinfo));
            // Parts 1 and 1 make 0x0101, which is 257 and below the required 1.2.
            Assert.Contains("version 257", errinfo);
            // Without a board and device the board check is skipped.
            Assert.True(new XModemData().Fill(otherInfo, null, null, ref errinfo));

            Assert.False(new XModemData().Fill(fits + ".missing", null, null, ref errinfo));
            Assert.Contains(fits + ".missing", errinfo);
            File.Delete(fits);
            File.Delete(otherInfo);
            File.Delete(oldVersion);
        }
    }
}
