/*
 * Runs the worker's serial jobs end to end and checks their effects. Each test opens a DeviceLine
 * from an option string, connects a WorkerSession to its port, and sets static UpdateInfo or
 * PwrCellInfo fields as the job's input. It then runs a MsgFlag job and checks the recorded steps,
 * progress, output, the device's image file or the device info read back. UpdateInfo is static and
 * shared by every test, so the constructor resets its flags first.
 */
using System.IO;
using System.Linq;
using BatteryView.Utilities;
using Ralnovex.Battery;
using Xunit;
using Step = BatteryView.Utilities.UpdateInfo.UpdateStep;

namespace Tests
{
    /// <summary>
    /// The worker's serial jobs against the BMS device stand-in behind a pseudo-terminal.
    /// </summary>
    public class SerialJobTests
    {
        /// <summary>
        /// Options for the device on the line. The name, board and barcode are what the info
        /// assertions read back, and the coulomb value 52000 is expected to show up as 52 in
        /// UpdateInfo.PreDevCoul.
        /// </summary>
        private const string Device = "--name DemoPack --board DPB-01 --barcode SN0001 --coul 52000";

        /// <summary>
        /// xUnit builds a new instance for each test, so resetting the static flags here keeps one
        /// test's ImmediateUpdate, EEPROM clear or saved barcode from leaking into the next.
        /// </summary>
        public SerialJobTests()
        {
            UpdateInfo.ImmediateUpdate = false;
            UpdateInfo.CancelLastUpdate = false;
            UpdateInfo.WillClrEEprom = false;
            UpdateInfo.BarCodeBeforeUpdate = null;
        }

        private static string DevInfo(string key)
        {
            // Finds the first device-info field with this key in the list that Connect fills, and
            // gives null when its value is null.
            object value = PwrCellInfo.ListDevInfoDataFieldInfo.Find(f => f.Key == key).Value;
            return value == null ? null : value.ToString();
        }

        [Fact]
        public void ConnectReadsTheDeviceInfoAndTotalCoulomb()
        {
            using (DeviceLine line = new DeviceLine(Device))
            using (WorkerSession session = new WorkerSession(DeviceLine.Folder))
            {
                session.Connect(line.Port);

                Assert.Equal(ConnectState.ConsoleConnected, session.Bms.ConnectState);
                Assert.Equal("DemoPack", DevInfo("Device name"));
                Assert.Equal("DPB-01", DevInfo("Board"));
                Assert.Equal("SN0001", DevInfo("Barcode"));
                Assert.Equal(52, UpdateInfo.PreDevCoul);
            }
        }

        [Fact]
        public void UpdateSendsTheFileThenClearsTheEEpromAndWritesTheBarcodeBack()
        {
            string bin = TestFiles.MakeBin("DEMOPACK-01", 1, 2, 3000);
            using (DeviceLine line = new DeviceLine(Device))
            using (WorkerSession session = new WorkerSession(DeviceLine.Folder))
            {
                session.Connect(line.Port);
                UpdateInfo.WillClrEEprom = true;
                UpdateInfo.UpdateBinPath = bin;

                // The session output is passed as the failure message, so a failed run shows the
                // serial exchange.
                Assert.True(session.Run(MsgFlag.UpdateVersion, 60), session.Output);

                // With WillClrEEprom set, the whole sequence runs: after the file is sent the job
                // reconnects, clears the EEPROM, resets, reconnects again and writes back the
                // barcode read at connect. That is why Barcode still reads SN0001 afterwards.
                Assert.Equal("BeforeStart BinSelected Start BinFinished ConnectedAfterUpdate EEPRClr Reset ConnectedAfterEEPClr WriteBarCode Complete",
                    string.Join(" ", session.Steps));
                Assert.Equal(100, session.Progress.Last());
                Assert.Equal(File.ReadAllBytes(bin), File.ReadAllBytes(line.ImagePath));
                Assert.Equal("SN0001", DevInfo("Barcode"));
            }
            File.Delete(bin);
        }

        [Fact]
        public void UpdateRefusesAFileForAnotherBoard()
        {
            string bin = TestFiles.MakeBin("OTHERBRD-01", 1, 2, 3000);
            using (DeviceLine line = new DeviceLine(Device))
            using (WorkerSession session = new WorkerSession(DeviceLine.Folder))
            {
                session.Connect(line.Port);
                UpdateInfo.UpdateBinPath = bin;

                Assert.False(session.Run(MsgFlag.UpdateVersion, 5));

                // The board check comes before Start, so the job stops right after BeforeStart and
                // the device never gets an image file.
                Assert.Equal("BeforeStart Fail", string.Join(" ", session.Steps));
                Assert.Contains("OTHERBRD-01", UpdateInfo.UpdateErrorInfo);
                Assert.False(File.Exists(line.ImagePath));
            }
            File.Delete(bin);
        }

        [Fact]
        public void ReUpdateRecoversADeviceStuckInItsBootloader()
        {
            string bin = TestFiles.MakeBin("ANY", 0, 1, 2000);
            using (DeviceLine line = new DeviceLine(Device + " --boot"))
            using (WorkerSession session = new WorkerSession(DeviceLine.Folder))
            {
                // Set before Connect, since this device is started with --boot.
                UpdateInfo.ImmediateUpdate = true;
                session.Connect(line.Port);
                // The barcode the recovery writes to the device; the last assertion reads SN0002
                // back.
                UpdateInfo.BarCodeBeforeUpdate = "SN0002";

                // A missing file fails before anything is sent.
                UpdateInfo.UpdateBinPath = bin + ".missing";
                Assert.False(session.Run(MsgFlag.ReUpdateVersion, 2));
                Assert.Equal(Step.Fail, Assert.Single(session.Steps));
                Assert.Contains(".missing", UpdateInfo.UpdateErrorInfo);
                // Clearing keeps the first run's Fail out of the step checks on the second run.
                session.Steps.Clear();

                UpdateInfo.UpdateBinPath = bin;

                Assert.True(session.Run(MsgFlag.ReUpdateVersion, 60), session.Output);

                // A recovery run begins at PreStart rather than BeforeStart.
                Assert.Equal(Step.PreStart, session.Steps.First());
                Assert.Contains(Step.FileFinished, session.Steps);
                Assert.Equal(Step.Complete, session.Steps.Last());
                Assert.Equal(File.ReadAllBytes(bin), File.ReadAllBytes(line.ImagePath));
                Assert.Equal("SN0002", DevInfo("Barcode"));
            }
            File.Delete(bin);
        }

        [Fact]
        public void SetBarCodeStoresTheCodeAndDisconnectQuits()
        {
            using (DeviceLine line = new DeviceLine(Device))
            using (WorkerSession session = new WorkerSession(DeviceLine.Folder))
            {
                session.Connect(line.Port);
                // The command the SetBarCode job sends, built from the same write command that the
                // update uses.
                PwrCellInfo.BarCodeSetCmd = UpdateInfo.WriteBarCommand + " SN0777";

                Assert.True(session.Run(MsgFlag.SetBarCode, 10));
                Assert.True(PwrCellInfo.BarCodeSetResult);

                Assert.True(session.Run(MsgFlag.Disconnect, 10));
                Assert.Equal(ConnectState.ConsoleDisconnected, session.Bms.ConnectState);
                string output = session.Output;
                // Only the output after the last disconnect marker is searched, so a quit command
                // sent earlier can't satisfy the check.
                Assert.Contains(ConnectInfo.QuitCmd, output.Substring(output.LastIndexOf("Start disconnecting")));

                // Reconnecting reads the device info again, which shows that SN0777 was stored on
                // the device.
                session.Connect(line.Port);
                Assert.Equal("SN0777", DevInfo("Barcode"));
            }
        }

        [Fact]
        public void ConnectToALineWhereNothingAnswersRaisesTheTimeoutEvent()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bv-config-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // A copy of the connect config with TryTime lowered from 3 to 1, so the failing
            // connect gives up after a single attempt.
            File.WriteAllText(Path.Combine(folder, "ConnConfig.xml"),
                File.ReadAllText(DeviceLine.Folder + "ConnConfig.xml").Replace("TryTime=\"3\"", "TryTime=\"1\""));
            // With null options nothing answers on this line.
            using (DeviceLine line = new DeviceLine(null))
            using (WorkerSession session = new WorkerSession(folder + "/"))
            {
                session.Connect(line.Port);

                Assert.NotEqual(ConnectState.ConsoleConnected, session.Bms.ConnectState);
                Assert.NotEmpty(session.Errors);
                Assert.Contains(Step.ConnectTimeout, session.Steps);
            }
            Directory.Delete(folder, true);
        }
    }
}
