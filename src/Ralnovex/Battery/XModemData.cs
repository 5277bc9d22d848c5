using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BatteryView.Utilities;

namespace Ralnovex.Battery
{
    /// <summary>
    /// The firmware file cut into XMODEM frames of 128 data bytes.
    /// </summary>
    public class XModemData
    {
        private const int BlockSize = 128;
        private const byte Padding = 0x1A;

        public List<XmodemFrame> Xmodem = new List<XmodemFrame>();

        /// <summary>
        /// With a board given, the board info and version are read from the file into UpdateInfo
        /// first, and a file that UpdateInfo.VerifyBinFile refuses is not framed. errinfo tells
        /// why a file was refused.
        /// </summary>
        public bool Fill(string filename, string board, string devName, ref string errinfo)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(filename);
                if (board != null)
                {
                    UpdateInfo.BinBoardInfo = Encoding.ASCII.GetString(data, UpdateInfo.BinBoardInfoOffset, UpdateInfo.BinBoardInfoLen).Trim('\0');
                    byte[] version = new byte[4];
                    Array.Copy(data, UpdateInfo.BinVersionOffset, version, 0, Math.Min(UpdateInfo.BinVersionLen, version.Length));
                    UpdateInfo.BinVersion = BitConverter.ToInt32(version, 0);
                }
            }
            catch (Exception ex)
            {
                errinfo = "Fail to read " + filename + ": " + ex.Message;
                return false;
            }

            string reason = string.Empty;
            if (board != null && !UpdateInfo.VerifyBinFile(devName, board, UpdateInfo.BinVersion, UpdateInfo.BinBoardInfo, ref reason))
            {
                errinfo = string.IsNullOrEmpty(reason)
                    ? "The file " + filename + " (board info " + UpdateInfo.BinBoardInfo + ", version " + UpdateInfo.BinVersion
                        + ") does not fit device " + devName + " with board " + board
                    : reason;
                return false;
            }

            Xmodem.Clear();
            for (int offset = 0; offset < data.Length; offset += BlockSize)
            {
                XmodemFrame frame = new XmodemFrame();
                // The byte cast wraps the packet number from 255 back to 0.
                frame._pktNum = (byte)(Xmodem.Count + 1);
                frame._pktNumCp = (byte)(255 - frame._pktNum);
                frame._pktData = Enumerable.Repeat(Padding, BlockSize).ToArray();
                Array.Copy(data, offset, frame._pktData, 0, Math.Min(BlockSize, data.Length - offset));
                frame.chksum = (byte)frame._pktData.Sum(b => (int)b);
                Xmodem.Add(frame);
            }
            return true;
        }
    }
}
