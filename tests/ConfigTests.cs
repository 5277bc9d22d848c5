/*
 * Loads the shipped config files through a worker session, then checks the static readers one by
 * one: attribute lookup, the shift and connect settings, board-and-version checks for update
 * images, and device-info extraction. Several tests write static lists and settings directly. Each
 * test therefore sets up the state it checks itself, and the harness runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BatteryView.Utilities;
using Ralnovex.Battery;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The config files and the rules their readers rest on.
    /// </summary>
    public class ConfigTests
    {
        [Fact]
        public void PreInitializeAndInitializeLoadTheShippedConfigFiles()
        {
            // The test assembly's folder is the start path, so PreInitialize and Initialize read
            // the config files found there.
            using (WorkerSession session = new WorkerSession(DeviceLine.Folder))
            {
                Assert.True(session.Run(MsgFlag.PreInitialize, 5));
                Assert.Equal(new[] { "Device name", "Board", "Barcode" }, PwrCellInfo.ListDevInfoDataFieldInfo.Select(f => f.Key));
                Assert.Equal("info", ConnectInfo.InfoCommand);
                CommandInfo connectCmd = Assert.Single(ConnectInfo.ConnectCmd);
                // The single connect command has empty command text, so only the prompt end flag
                // and a timeout of 3 are set.
                Assert.Equal(new object[] { "", "ralnovex>", 3 }, new object[] { connectCmd.Cmd, connectCmd.EndFlag, connectCmd.Timeout });
                Assert.True(ConnectInfo.NeedCmdQuit);

                Assert.True(session.Run(MsgFlag.Initialize, 5));
                Assert.Equal("updata", UpdateInfo.Command);
                Assert.True(UpdateInfo.WriteBar);
                Assert.Equal("setbar", UpdateInfo.WriteBarCommand);
                Assert.Equal("DemoPack", Assert.Single(UpdateInfo.DevBoardBinInfoList).DevName);
            }
        }

        [Fact]
        public void CheckAttriValGivesPresentValuesAndRefusesMissingRequiredOnes()
        {
            Dictionary<string, string> attrs = new Dictionary<string, string> { { "Set", "1" }, { "Empty", "" } };
            string val;

            // A present attribute gives true and its value, even an empty one. A missing attribute
            // returns false when the fourth argument is true, and throws an exception naming it
            // when that argument is false.
            Assert.True(XmlUtilities.XmlUtilities.CheckAttriVal(attrs, "Set", out val, false));
            Assert.Equal("1", val);
            Assert.True(XmlUtilities.XmlUtilities.CheckAttriVal(attrs, "Empty", out val, false));
            Assert.Equal("", val);
            Assert.False(XmlUtilities.XmlUtilities.CheckAttriVal(attrs, "Missing", out val, true));
            Exception ex = Assert.ThrowsAny<Exception>(() => XmlUtilities.XmlUtilities.CheckAttriVal(attrs, "Missing", out val, false));
            Assert.Contains("Missing", ex.Message);
        }

        [Fact]
        public void GetShiftInfoParsesTheShiftSequenceAndConnectCommands()
        {
            // ShiftSeq takes hex bytes split by commas or spaces, with or without 0x, so "0x1A,2B
            // 0x03" gives 1A, 2B, 03. ConnectCmd holds semicolon-separated command, end flag,
            // timeout entries: "broken" is dropped and ",#,1" keeps an empty command.
            ConnectInfo.GetShiftInfo(new Dictionary<string, string> {
                { "NeedShift", "true" }, { "ShiftBaud", "9600" }, { "ShiftSeq", "0x1A,2B 0x03" }, { "TryTime", "2" },
                { "ConnectCmd", "ver,ralnovex>,4;broken;,#,1" } });

            Assert.Equal(new byte[] { 0x1A, 0x2B, 0x03 }, ConnectInfo.ShiftSeq);
            Assert.Equal(9600, ConnectInfo.ShiftBaud);
            Assert.Equal(2, ConnectInfo.TryTime);
            // NeedCmdQuit reads false under this config, though the shipped one gave true.
            Assert.False(ConnectInfo.NeedCmdQuit);
            Assert.Equal(new[] { "ver|ralnovex>|4", "|#|1" }, ConnectInfo.ConnectCmd.Select(c => c.Cmd + "|" + c.EndFlag + "|" + c.Timeout));
            // A dictionary holding only an empty ConnectCmd throws. The next call shows that an
            // empty ConnectCmd beside the other keys is accepted.
            Assert.ThrowsAny<Exception>(() => ConnectInfo.GetShiftInfo(new Dictionary<string, string> { { "ConnectCmd", "" } }));

            ConnectInfo.GetShiftInfo(new Dictionary<string, string> {
                { "NeedShift", "true" }, { "ShiftBaud", "9600" }, { "ShiftSeq", "0x1A, 0x2B" }, { "TryTime", "2" }, { "ConnectCmd", "" } });
            Assert.Equal(new byte[] { 0x1A, 0x2B }, ConnectInfo.ShiftSeq);
        }

        [Fact]
        public void VerifyBinFileFollowsTheDevBoardBinPairs()
        {
            string info = string.Empty;
            // Entries are split by a full-width comma here and by an ASCII comma below. Each entry
            // is device#boards#version rule#info, with boards split by '|'. DevB has no rule, so
            // version 0 passes.
            TestFiles.LoadUpdateConfig("DevBoardBinPair=\"DevA#B1|B2#GREATEREQUAL1.2#INFO-A，DevB#B3#INFO-B\"");

            Assert.True(UpdateInfo.VerifyBinFile("DevA", "B2", 0x0103, "INFO-A", ref info));
            Assert.True(UpdateInfo.VerifyBinFile("DevB", "B3", 0, "INFO-B", ref info));
            // Each refusal has one mismatch: B3 is not among DevA's boards, 0x0101 reads as 1.1
            // (below 1.2, while 0x0103 is 1.3), or the info differs. None of them writes into
            // info.
            Assert.False(UpdateInfo.VerifyBinFile("DevA", "B3", 0x0103, "INFO-A", ref info));
            Assert.False(UpdateInfo.VerifyBinFile("DevA", "B1", 0x0101, "INFO-A", ref info));
            Assert.False(UpdateInfo.VerifyBinFile("DevA", "B1", 0x0103, "INFO-B", ref info));
            Assert.Equal(string.Empty, info);

            // DevC's LESS rule has no version, and checking DevA, whose own entry would pass,
            // fails with info naming DevC.
            TestFiles.LoadUpdateConfig("DevBoardBinPair=\"DevC#B1#LESS#INFO-C,DevA#B1#GREATEREQUAL1.2#INFO-A\"");
            Assert.False(UpdateInfo.VerifyBinFile("DevA", "B1", 0x0103, "INFO-A", ref info));
            Assert.Equal("Lack of version check info for DevC", info);
        }

        [Fact]
        public void RegoutDeviceInfoMatchesTheFieldsInTextOrder()
        {
            PwrCellInfo.ListDevInfoDataFieldInfo.Clear();
            foreach (string key in new[] { "A", "B", "C" })
            {
                PwrCellInfo.ListDevInfoDataFieldInfo.Add(new DataFieldInfo(new Dictionary<string, string> {
                    { "Key", key }, { "RegexStr", "(?<=" + key + ":)\\d+" } }));
            }
            PwrCellInfo.ListDevInfoDataFieldInfo[2].Value = "old";

            // B takes 2, the match after A's, not the earlier 0. C matches nothing and keeps
            // "old".
            new BatManageUnit().RegoutDeviceInfo("B:0 A:1 B:2");

            Assert.Equal(new object[] { "1", "2", "old" }, PwrCellInfo.ListDevInfoDataFieldInfo.Select(f => f.Value));
        }
    }
}
