/*
 * Keeps the firmware-update settings and running state as static members. Field initializers
 * supply the defaults, and InitializeUpdateFlags overwrites them from the attributes of an XML
 * config file's Item nodes. That file supplies serial settings, timeouts, command strings, byte
 * sequences, regex sets matched against device replies, bin-file offsets, and device/board/bin
 * pairings. The StartFlag patterns are also registered with SerialCommunication. VerifyBinFile
 * then checks a bin file's device, board, version and board info against the DevBoardBinInfoList
 * built during initialization, so initialization must come first. Keys missing from the file keep
 * their previous values, except ResetCommand, which falls back to a fixed default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using XmlUtilities;

namespace BatteryView.Utilities
{
    /// <summary>
    /// Update functions
    /// </summary>
    public static class UpdateInfo
    {
        public enum PackageTransFlag : int
        {
            ACK = 0,
            NAK = 1,
            CAN = 2,
            UpdateAgain = 3,
            BackSystem = 4,
            UnKnown = 5,
            PortError = 6,
        }

        public enum BinTransFlag : int
        {
            Finish = 0,
            EotFail = 1,
            Rtry = 2,
            Timeout = 3,
            Unknown = 4,
        }

        public enum UpdateStep : int
        {
            BeforeStart = 0,
            BinSelected = 1,
            PreStart = 2,
            Start = 3,
            InitError = 4,
            ReSend = 5,
            Fail = 6,
            FailEnterBoot = 7,
            NoTransFirstFlag = 8,
            BinFinished = 9,
            ErrorRetry = 10,
            BacktoSystem = 11,
            EEPRClr = 12,
            FailEEPClr = 13,
            Reset = 14,
            WriteBarCode = 15,
            FailWriteBarCode = 16,
            WriteNoBarCode = 17,
            WriteCoul = 18,
            FailWriteCoul = 19,
            CancelWriteCoul = 20,
            Disconnect = 21,
            Complete = 22,
            FileFinished = 23,
            ConnectedAfterUpdate = 24,
            ConnectFailAfterUpdate = 25,
            ConnectedAfterEEPClr = 26,
            ConnectFailAfterEEPClr = 27,
            ShiftFailed = 28,
            ConnectTimeout = 29,
        }

        public const string CheckType = "Sum Check";
        /// <summary>
        /// Single control characters built from their character codes. They serve as literal regex
        /// patterns below and in the ErrorFlag parsing.
        /// </summary>
        public static readonly string ACK = Convert.ToChar(6).ToString();
        public static readonly string NAK = Convert.ToChar(21).ToString();
        public static readonly string CANCEL = Convert.ToChar(24).ToString();
        public static readonly byte[] Eot = { 4 };

        /// <summary>
        /// These names double as config keywords: the DevBoardBinPair parsing matches them
        /// case-insensitively, so "greaterequal" selects GREATEREQUAL.
        /// </summary>
        public enum VersionCheckType
        {
            NONE = 0,
            LESS = 1,
            LESSEQUAL = 2,
            EQUAL = 3,
            GREATER = 4,
            GREATEREQUAL = 5
        }

        /// <summary>
        /// One allowed pairing of a device name and its boards with the board info that a bin file
        /// must carry, plus an optional version rule. ConfiguredBinVersion -1 means no version was
        /// configured.
        /// </summary>
        public class DevBoardBinInfo
        {
            public string DevName;
            public List<string> BoardList = null;
            public VersionCheckType BinVersionCheckType = VersionCheckType.NONE;
            public int ConfiguredBinVersion;
            public string ConfiguredBinBoardInfo;

            /// <summary>
            /// Used for three-part config entries. Check type NONE with version -1 lets any bin
            /// version pass.
            /// </summary>
            public DevBoardBinInfo(string devName, List<string> boardList, string binBoardInfo)
            {
                DevName = devName;
                BoardList = boardList;
                BinVersionCheckType = VersionCheckType.NONE;
                ConfiguredBinVersion = -1;
                ConfiguredBinBoardInfo = binBoardInfo;
            }

            /// <summary>
            /// Used for four-part config entries. The version can still be -1 here if the version
            /// text held no major.minor number, and VerifyBinFile then rejects every file.
            /// </summary>
            public DevBoardBinInfo(string devName, List<string> boardList,VersionCheckType binVersionCheckType, int configuredBinVersion, string binBoardInfo)
            {
                DevName = devName;
                BoardList = boardList;
                ConfiguredBinVersion = configuredBinVersion;
                BinVersionCheckType = binVersionCheckType;
                ConfiguredBinBoardInfo = binBoardInfo;
            }

            /// <summary>
            /// Compares the version read from a bin file against the configured one under the
            /// configured rule. With GREATEREQUAL and a configured 258 (from "1.2"), version 259
            /// passes and 257 fails.
            /// </summary>
            public bool CheckBinVersion(int version)
            {
               switch (BinVersionCheckType)
                {
                    case VersionCheckType.EQUAL:
                        return (version == ConfiguredBinVersion);
                    case VersionCheckType.LESS:
                        return (version < ConfiguredBinVersion);
                    case VersionCheckType.LESSEQUAL:
                        return (version <= ConfiguredBinVersion);
                    case VersionCheckType.GREATER:
                        return (version > ConfiguredBinVersion);
                    case VersionCheckType.GREATEREQUAL:
                        return (version >= ConfiguredBinVersion);
                    case VersionCheckType.NONE:
                        return true;
                    default:
                        // An integer cast to VersionCheckType that matches no named value fails
                        // every version.
                        return false;
                }
            }
        }

        public static string ClearEEpromCommand { get; set; }
        public static string WriteBarCommand { get; set; }
        public static string ResetCommand { get; set; }
        public static bool ImmediateUpdate { get; set; }
        public static bool CancelLastUpdate { get; set; }
        public static string UpdateBinPath { get; set; }
        public static string BarCodeBeforeUpdate { get; set; }
        public static int PackageTryCount { get; set; }
        public static int CurrentPackageIdx { get; set; }
        public static int PreDevCoul { get; set; }
        public static int PostDevCoul { get; set; }
        public static string UpdateErrorInfo { get; set; }
        /// <summary>
        /// The default start pattern matches one or more NAK characters. A StartFlag key replaces
        /// the whole array.
        /// </summary>
        public static System.Text.RegularExpressions.Regex[] RgxUpdataStart = new System.Text.RegularExpressions.Regex[]{
            new System.Text.RegularExpressions.Regex(NAK + "{1,}") };
        public static byte[] UpdataStartSeq;
        public static string StrUpdataStart = "C"+NAK + NAK + NAK;
        public static byte[] CancelFlag;
        public static int pktNum = 0;
        public static int count = 0;
        public static int totalcount = 0;
        /// <summary>
        /// These are the byte positions and lengths of the board info and version inside a bin
        /// file, and BinOffsetInfo and BinVersionInfo override them. The defaults are offset 1048
        /// with length 11 and offset 1024 with length 4.
        /// </summary>
        public static int BinBoardInfoOffset = 0x0418;
        public static int BinBoardInfoLen = 11;
        public static string BinBoardInfo = string.Empty;
        public static int BinVersionOffset = 0x0400;
        public static int BinVersionLen = 4;
        public static int BinVersion = -1;

        public static System.Text.RegularExpressions.Regex RgxUpdataAck = new System.Text.RegularExpressions.Regex(ACK);
        public static System.Text.RegularExpressions.Regex RgxUpdataNak = new System.Text.RegularExpressions.Regex(NAK);
        /// <summary>
        /// The default error set is three or more NAKs, or "updata" then "again" in any case. An
        /// ErrorFlag key replaces it.
        /// </summary>
        public static System.Text.RegularExpressions.Regex[] RgxUpdataLastError = new System.Text.RegularExpressions.Regex[]{
            new System.Text.RegularExpressions.Regex(NAK + "{3,}") ,
            new System.Text.RegularExpressions.Regex("updata again",System.Text.RegularExpressions.RegexOptions.IgnoreCase)};
        public static System.Text.RegularExpressions.Regex[] RgxBackSystem = new System.Text.RegularExpressions.Regex[]{
             new System.Text.RegularExpressions.Regex("back to",System.Text.RegularExpressions.RegexOptions.IgnoreCase) };
        /// <summary>
        /// The default finish pattern ignores case, but a pattern from the EndFlag key is
        /// case-sensitive.
        /// </summary>
        public static System.Text.RegularExpressions.Regex RgxUpdataFinish
            = new System.Text.RegularExpressions.Regex("ok", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// Both collections are cleared and refilled only when their config key is present.
        /// </summary>
        public static Dictionary<string, string> BoardBinDict = new Dictionary<string, string>();
        public static List<DevBoardBinInfo> DevBoardBinInfoList = new List<DevBoardBinInfo>();

        public static List<string> ListBinUpdataInfo = new List<string>();

        public static string CommonBoardInfo = "US2000C";

        public static bool IsRetry = false;
        public static bool WillClrEEprom = false;
        /// <summary>
        /// These defaults stay in force for any key that the config file omits.
        /// </summary>
        public static int ResendCount = 20;
        public static int ConnectCount = 3;
        public static int WaitStartUpdateTimeout = 5;
        public static int WaitFinishUpdateTimeout = 5;
        public static int WaitPacketTimeout = 2;
        public static int PacketIntervalTime = 10;
        public static bool WriteBar = false;
        public static string WriteBarCommandFlag = "WriteBarCommandFlag";
        public static bool ClearEEprom = false;
        public static string ClearEEpromCommandFlag = "Command completed successfully";
        public static string Command = "updata";
        public static int BaudRate = 115200;    
        /// <summary>
        /// 初始化升级相关标志位
        /// </summary>
        /// <param name="updateConfigFileName"></param>
        public static void InitializeUpdateFlags(string updateConfigFileName)
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();
            string strVal = string.Empty;

            // The attributes of all Item nodes are gathered into retDict, which every key check
            // below reads.
            XmlUtilities.XmlUtilities.LoadXmlFile(updateConfigFileName);
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("Item", ref retDict);

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "Command", out strVal, true))
            {
                Command = strVal;
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "Baudrate", out strVal, true))
            {
                // Convert.ToInt32 throws on non-numeric text and nothing here catches it, so one
                // bad integer value stops the method and leaves all later keys unread.
                BaudRate = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ResendCount", out strVal, true))
            {
                ResendCount = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ConnectCount", out strVal, true))
            {
                ConnectCount = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "WaitStartUpdateTimeout", out strVal, true))
            {
                WaitStartUpdateTimeout = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "WaitFinishUpdateTimeout", out strVal, true))
            {
                WaitFinishUpdateTimeout = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "WaitPacketTimeout", out strVal, true))
            {
                WaitPacketTimeout = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "PacketIntervalTime", out strVal, true))
            {
                PacketIntervalTime = Convert.ToInt32(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "WriteBar", out strVal, true))
            {
                // bool.Parse accepts "true" or "false" in any case. Any other text throws out of
                // the method.
                WriteBar = bool.Parse(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ClearEEprom", out strVal, true))
            {
                ClearEEprom = bool.Parse(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "StartByteFlag", out strVal, true))
            {
                // Items are separated by an ASCII or a full-width comma and read as hex bytes with
                // an optional "0x" prefix, so "0x01,2F" gives {1, 47}. A malformed item or one
                // above FF throws out of the method.
                char[] separators = { '，', ',' };
                string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                UpdataStartSeq = new byte[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    string hexText = string.Empty;
                    if (items[i].StartsWith("0x"))
                    {
                        hexText = items[i].Remove(0, 2);
                    }
                    else
                    {
                        hexText = items[i];
                    }
                    UpdataStartSeq[i] = Convert.ToByte(hexText, 0x10);
                }
            }

            // Items are separated by '#'. Each item becomes one alternative start pattern.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "StartFlag", out strVal, true))
            {
                char[] separators = { '#' };
                string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                
                int itemCount = items.Length;
                RgxUpdataStart = new System.Text.RegularExpressions.Regex[itemCount];

                System.Text.RegularExpressions.Regex RgxHexRec = new System.Text.RegularExpressions.Regex(@"0x[a-fA-F0-9]+");
                for (int i = 0; i < itemCount; i++)
                {
                    string item = items[i];
                    if (RgxHexRec.Match(item).Success)
                    {
                        // An item such as 0x15 becomes a regex on the single character with that
                        // code. Any other item is used as a pattern exactly as written.
                        int iValue = Convert.ToInt32(item, 0x10);
                        RgxUpdataStart[i] = new System.Text.RegularExpressions.Regex(
                            Convert.ToChar(iValue).ToString());
                    }
                    else
                        RgxUpdataStart[i] = new System.Text.RegularExpressions.Regex(item);
                }

                // Registering the new patterns with SerialCommunication makes the serial side
                // recognize the configured start reply.
                BatteryView.Communication.SerialCommunication.AddSyncFlags(BatteryView.Communication.SerialCommunication.ResponsePattern.UpdateStart, RgxUpdataStart);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "CancelFlag", out strVal, true))
            {
                char[] separators = { '#' };
                string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                int itemCount = items.Length;
                // The array has one slot per '#' item. Items without a 0x number keep the value 0
                // in their slot.
                CancelFlag = new byte[itemCount];

                System.Text.RegularExpressions.Regex RgxHexRec = new System.Text.RegularExpressions.Regex(@"0x[a-fA-F0-9]+");
                for (int i = 0; i < itemCount; i++)
                {
                    string item = items[i];
                    if (RgxHexRec.Match(item).Success)
                    {
                        CancelFlag[i] =  Convert.ToByte(item, 0x10);
                    }
                }
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "EndFlag", out strVal, true))
            {
                // The EndFlag value is used as a regex pattern exactly as written.
                RgxUpdataFinish = new Regex(strVal);
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ErrorFlag", out strVal, true))
            {
                char[] separators = { '#' };
                string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                int itemCount = items.Length;
                RgxUpdataLastError = new Regex[itemCount];

                for (int i = 0; i < itemCount; i++)
                {
                    string item = items[i];
                    // Any item containing the text "NAK" matches a single NAK character, not the
                    // three-or-more of the default.
                    if (item.Contains("NAK"))
                        RgxUpdataLastError[i] = new Regex(NAK);
                    else
                        RgxUpdataLastError[i] = new Regex(item);
                }
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "BackFlag", out strVal, true))
            {
                char[] separators = { '#' };
                string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                int itemCount = items.Length;
                // Each '#' item becomes one case-sensitive pattern that is checked for the
                // back-to-system reply.
                RgxBackSystem = new Regex[itemCount];

                for (int i = 0; i < itemCount; i++)
                {
                    string item = items[i];
                    RgxBackSystem[i] = new Regex(item);
                }
            }


            // The format is "board#bin" entries joined by ASCII commas. Entries that do not split
            // into exactly two parts are skipped.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "BoardBinPair", out strVal, true))
            {
                char[] entrySeparators = { ',' };
                char[] partSeparators = { '#' };

                string[] items = strVal.Split(entrySeparators, System.StringSplitOptions.RemoveEmptyEntries);
                int itemCount = items.Length;

                BoardBinDict.Clear();

                for (int i = 0; i < itemCount; i++)
                {
                    string item = items[i];
                    string[] parts = item.Split(partSeparators, System.StringSplitOptions.RemoveEmptyEntries);
                    // Dictionary.Add throws on a board that appears twice, which stops the method.
                    if (2 == parts.Length)
                        BoardBinDict.Add(parts[0].Trim(), parts[1].Trim());
                }
            }

            // The format is "dev#board1|board2#boardinfo" or "dev#board1|board2#RULE
            // major.minor#boardinfo". Entries are separated by an ASCII or a full-width comma, and
            // entries with any other part count are skipped.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "DevBoardBinPair", out strVal, true))
            {
                char[] entrySeparators = { ',', '，' };
                char[] partSeparators = { '#' };

                string[] items = strVal.Split(entrySeparators, System.StringSplitOptions.RemoveEmptyEntries);
                int itemCount = items.Length;

                DevBoardBinInfoList.Clear();

                for (int i = 0; i < itemCount; i++)
                {
                    string item = items[i].Trim();
                    if (string.IsNullOrEmpty(item))
                    {
                        continue;
                    }
                    // Empty parts are kept, so "Dev##Info" still counts as three parts, with an
                    // empty board list text.
                    string[] parts = item.Split(partSeparators);
                    if (3 == parts.Length)
                    {
                        string strDevName = parts[0].Trim();
                        string strBoards = parts[1].Trim();
                        string strBinBoardInfo = parts[2].Trim();
                        char[] boardSeparators = { '|' };
                        // Only the whole board text was trimmed, so "b1 | b2" yields "b1 " and "
                        // b2", and the spaces become part of the board names that VerifyBinFile
                        // compares.
                        string[] boards = strBoards.Split(boardSeparators);

                        List<string> listBoards = boards.ToList<string>();
                            
                        DevBoardBinInfo info = new DevBoardBinInfo(strDevName, listBoards, strBinBoardInfo);

                        DevBoardBinInfoList.Add(info);
                    }
                    else if (4 ==  parts.Length)
                    {
                        string strDevName = parts[0].Trim();
                        string strBoards = parts[1].Trim();
                        string strBinVersion = parts[2].Trim();
                        string strBinBoardInfo = parts[3].Trim();

                        int version = -1;
                        VersionCheckType checkType = VersionCheckType.NONE;
                        
                        char[] boardSeparators = { '|' };
                        string[] boards = strBoards.Split(boardSeparators);
                        List<string> listBoards = boards.ToList<string>();

                        if (!string.IsNullOrEmpty(strBinVersion))
                        {
                            // The first run of letters picks the rule. A word that is not a
                            // VersionCheckType name, such as "V", leaves the rule as NONE.
                            Regex rgxCheckType = new Regex("[a-zA-Z]+");
                            Match matchCheckType = rgxCheckType.Match(strBinVersion);
                            if (matchCheckType.Success)
                            {
                                VersionCheckType tmp;
                                if (Enum.TryParse<VersionCheckType>(matchCheckType.Value, true, out tmp))
                                {
                                    checkType = tmp;
                                }
                            }

                            // Only the first major.minor number is used. Without one, the version
                            // stays -1.
                            Regex rgxVersion = new Regex(@"\d+\.\d+");
                            Match matchVersion = rgxVersion.Match(strBinVersion);
                            if (matchVersion.Success)
                            {
                                byte[] bVersion = new byte[4];
                                bVersion.SetValue((byte)0, 0);
                                bVersion.SetValue((byte)0, 1);
                                bVersion.SetValue((byte)0, 2);
                                bVersion.SetValue((byte)0, 3);
                                char[] versionSeparators = { '.' };
                                string[] versionParts = matchVersion.Value.Split(versionSeparators);
                                if (2 == versionParts.Length)
                                {
                                    byte major = Convert.ToByte(versionParts[0], 10);
                                    byte minor = Convert.ToByte(versionParts[1], 10);
                                    // The minor part goes in byte 0 and the major part in byte 1,
                                    // so on a little-endian machine "1.2" becomes 0x0102, which is
                                    // 258. A part above 255 makes Convert.ToByte throw.
                                    bVersion.SetValue(minor, 0);
                                    bVersion.SetValue(major, 1);
                                    version = BitConverter.ToInt32(bVersion, 0);
                                }
                            }
                        }

                        DevBoardBinInfo info = new DevBoardBinInfo(strDevName, listBoards, checkType, version, strBinBoardInfo);

                        DevBoardBinInfoList.Add(info);
                    }
                }
            }
            // WriteBar was parsed above, so its new value is the one passed here. The same holds
            // for ClearEEprom in the two checks after this one.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "WriteBarCommand", out strVal, !WriteBar))
            {
                WriteBarCommand = strVal;
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "WriteBarCommandFlag", out strVal, !WriteBar))
            {
                WriteBarCommandFlag = strVal;
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ClearEEpromCommand", out strVal, !ClearEEprom))
            {
                ClearEEpromCommand = strVal;
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ClearEEpromCommandFlag", out strVal, !ClearEEprom))
            {
                ClearEEpromCommandFlag = strVal;
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "ResetCommand", out strVal, true))
            {
                ResetCommand = strVal;
            }
            else
            {
                // ResetCommand is the only key that falls back to a fixed value when the check
                // fails, so a previously loaded command does not carry over.
                ResetCommand = "trst";
            }

            // Both numbers, the length included, are read as hex after trimming NUL, LF and CR, so
            // "418#B" gives offset 1048 and length 11, while "418#11" gives length 17. Any parse
            // error is swallowed and the old values stay.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "BinOffsetInfo", out strVal, true))
            {
                try
                {
                    char[] separators = { '#' };
                    string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                    if (2 == items.Length)
                    {
                        BinBoardInfoOffset = Convert.ToInt32(items[0].Trim(new char[] { '\0', '\n', '\r' }), 16);
                        BinBoardInfoLen = Convert.ToInt32(items[1].Trim(new char[] { '\0', '\n', '\r' }), 16);
                    }
                }
                catch
                {

                }
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "BinVersionInfo", out strVal, true))
            {
                try
                {
                    char[] separators = { '#' };
                    string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                    // The input needs exactly two '#' items. Otherwise both values are left
                    // unchanged, as they are on a parse error.
                    if (2 == items.Length)
                    {
                        BinVersionOffset = Convert.ToInt32(items[0].Trim(new char[] { '\0', '\n', '\r' }), 16);
                        BinVersionLen = Convert.ToInt32(items[1].Trim(new char[] { '\0', '\n', '\r' }), 16);
                    }
                }
                catch
                {

                }
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(retDict, "BinUpdateInfo", out strVal, true))
            {
                try
                {
                    char[] separators = { '#' };
                    string[] items = strVal.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                    // The list is cleared before parsing. It then keeps the items in file order,
                    // with NUL, LF and CR trimmed and repeats dropped.
                    ListBinUpdataInfo.Clear();
                    if (items != null)
                    {
                        for (int i = 0; i < items.Length; i++)
                        {
                            string item = items[i].Trim(new char[] { '\0', '\n', '\r' });
                            if ( !ListBinUpdataInfo.Contains(item))
                            {
                                ListBinUpdataInfo.Add(item);

                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The entries are checked in list order, and the first one whose device, board, version
        /// rule and board info all match returns true. An empty list, or no match, returns false.
        /// info is written only when a version rule lacks its version, and is left unchanged
        /// otherwise.
        /// </summary>
        public static bool VerifyBinFile(string devName, string board, int binversion, string binBoardInfo, ref string info)
        {
            foreach (DevBoardBinInfo item in DevBoardBinInfoList)
            {
                // This check runs on every entry reached before a match, not only on matching
                // ones. A misconfigured entry earlier in the list therefore fails the call even
                // for other devices.
                if (VersionCheckType.NONE != item.BinVersionCheckType)
                {
                    if (-1 == item.ConfiguredBinVersion)
                    {
                        info = "Lack of version check info for " + item.DevName;
                        return false;
                    }
                }

                if ((item.DevName == devName) &&
                    (item.BoardList.Contains(board)) && 
                    item.CheckBinVersion(binversion))
                {
                    // The board info must be equal exactly, case included, to the text read from
                    // the bin file.
                    if (item.ConfiguredBinBoardInfo == binBoardInfo)
                    {
                        return true;
                    }

                }
            }
            return false;
        }
    }
}
