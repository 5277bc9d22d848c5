/*
 * Holds connection settings in static fields and exposes them through read-only properties.
 * GetShiftInfo fills the fields from a dictionary of attribute names and string values. It parses
 * an optional baud shift with its byte sequence, a try count, an optional quit command and a
 * semicolon-separated list of connect commands, and hands an optional pattern to
 * SerialCommunication as a sync flag. Until GetShiftInfo runs, the properties hold type defaults:
 * false, 0 or null. GetShiftInfo does not touch NameKeyString, InfoCommand or NameRgx, which are
 * set from outside.
 */
using System;
using System.Collections.Generic;
using BatteryView.Communication;

namespace BatteryView.Utilities
{
    public static class ConnectInfo
    {
        private static int _shiftBaud;
        private static byte[] _shiftSeq;
        private static int _trytime;
        private static bool _needShift;
        private static bool _needCmdquit;
        private static string _quitCmd;
        private static string _mainportname;
        private static int _mainportbaud;
        private static List<CommandInfo> _connectCmd;
        private static string _infocmd;
        private static string _namergx;

        static ConnectInfo()
        {
        }

        private static void CheckVal(string key, object obj, bool maynull)
        {
            if (!maynull && (obj == null || string.IsNullOrEmpty(obj.ToString())))
            {
                throw new Exception("The value of " + key + "is null or empty!");
            }
        }

        public static bool NeedShift
        {
            get { return _needShift; }
        }

        public static int ShiftBaud
        {
            get
            {
                return _shiftBaud;
            }
        }

        public static byte[] ShiftSeq
        {
            get
            {
                return _shiftSeq;
            }
        }

        public static int TryTime
        {
            get { return _trytime; }
        }

        public static string NameKeyString { get; set; }

        public static bool NeedCmdQuit
        {
            get { return _needCmdquit; }
        }

        public static string QuitCmd
        {
            get { return _quitCmd; }
        }

        public static List<CommandInfo> ConnectCmd
        {
            get { return _connectCmd; }
        }

        public static string InfoCommand
        {
            get { return _infocmd; }
            set { _infocmd = value; }
        }

        public static string NameRgx
        {
            get { return _namergx; }
            set { _namergx = value; }
        }

        public static void GetShiftInfo(Dictionary<string, string> info)
        {
            var val = string.Empty;
            // A missing NeedShift resets the flag to false, so a later call without it turns
            // shifting off again. bool.Parse accepts only true or false in any letter case and
            // throws FormatException on anything else.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "NeedShift", out val, true))
            {
                _needShift = bool.Parse(val);
            }
            else
            {
                _needShift = false;
            }

            // ShiftBaud and ShiftSeq are read only while shifting is on; when it is off they keep
            // whatever an earlier call stored.
            if (_needShift)
            {
                if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "ShiftBaud", out val, false))
                    _shiftBaud = int.Parse(val);
                if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "ShiftSeq", out val, false))
                {
                    // Entries may be split by commas, spaces or both, so "0x1A, 0x2B" gives two
                    // entries; the empty ones between separators are dropped.
                    var split = val.Split(new[] {',', ' '}, StringSplitOptions.RemoveEmptyEntries);
                    if (split != null)
                    {
                        var num = split.Length;
                        _shiftSeq = new byte[num];
                        for (var i = 0; i < num; i++)
                        {
                            // Each entry is hexadecimal with an optional lower-case 0x prefix:
                            // "0x1A" becomes "1A" and then 26, and a value above FF throws
                            // OverflowException.
                            var strByte = split[i].Trim();
                            var str = string.Empty;
                            if (strByte.StartsWith("0x"))
                                str = strByte.Remove(0, 2);
                            else
                                str = strByte;
                            _shiftSeq[i] = Convert.ToByte(str, 16);
                        }
                    }
                }
            }

            // TryTime is parsed with int.Parse, and when the attribute is absent the earlier value
            // stays.
            if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "TryTime", out val, false))
                _trytime = int.Parse(val);

            if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "NeedCmdquit", out val, true))
            {
                _needCmdquit = bool.Parse(val);
            }
            else
            {
                _needCmdquit = false;
            }

            // QuitCmd is only read while NeedCmdquit is true; otherwise the earlier value stays.
            if (_needCmdquit)
            {
                if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "QuitCmd", out val, true))
                {
                    _quitCmd = val;
                }
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "ConnectCmd", out val, false))
            {
                // A new list replaces the old one whenever the attribute is found, even when its
                // value is empty.
                _connectCmd = new List<CommandInfo>();
                if (!string.IsNullOrEmpty(val))
                {
                    // Commands are separated by semicolons, and each needs exactly three
                    // comma-separated parts, with the first two passed to CommandInfo in swapped
                    // order. "A,B,500;C,D" yields one CommandInfo("B", "A", 500); "C,D" and any
                    // empty entry from a trailing semicolon are dropped.
                    var commandStrings = val.Split(';');
                    if (commandStrings != null)
                    {
                        for (var i = 0; i < commandStrings.Length; i++)
                        {
                            var pairs = commandStrings[i].Split(',');
                            if (pairs != null)
                            {
                                if (pairs.Length == 3)
                                {
                                    // int.Parse tolerates spaces around the third part but throws
                                    // on anything non-numeric, which ends the whole parse.
                                    _connectCmd.Add(new CommandInfo(pairs[1], pairs[0],
                                        int.Parse(pairs[2])));
                                }
                            }
                        }
                    }
                }
            }

            if (XmlUtilities.XmlUtilities.CheckAttriVal(info, "SerialCommEventFlag", out val, true))
            {
                // The value is compiled as a regular expression, so an invalid pattern throws
                // ArgumentException before anything reaches SerialCommunication.
                SerialCommunication.AddSyncFlags(SerialCommunication.ResponsePattern.Regular, new[] {new System.Text.RegularExpressions.Regex(val)});
            }
        }
    }
}
