/*
 * Shared fixtures for the tests. DeviceLine runs socat to make a serial port path whose far end is
 * either the device program or a sink. WorkerSession drives one MsgBackgroundWorker by sending
 * messages and polling for their completion. TestFiles writes update images and update configs.
 * Tests across the assembly run one at a time because these fixtures and the code they drive share
 * static state, such as Update_Window.Startpath.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using BatteryView.ChildWindow;
using BatteryView.Communication;
using BatteryView.Utilities;
using Ralnovex.Battery;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A serial line behind a pseudo-terminal: the BMS device stand-in with the given options, or
    /// with null a line where nothing answers.
    /// </summary>
    public sealed class DeviceLine : IDisposable
    {
        /// <summary>
        /// The test assembly's folder with a trailing slash. Sessions use it as the start path, and
        /// the device program is found there.
        /// </summary>
        public static readonly string Folder = Path.GetDirectoryName(typeof(DeviceLine).Assembly.Location) + "/";

        public readonly string Port = Path.Combine(Path.GetTempPath(), "bv-" + Guid.NewGuid().ToString("N"));
        public readonly string ImagePath;
        private readonly Process _socat;

        public DeviceLine(string deviceOptions)
        {
            ImagePath = Port + ".bin";
            // With null options the far end discards all input, so nothing sent there is ever
            // answered. Otherwise mono runs the device program with the given options and
            // ImagePath as --image.
            string peer = deviceOptions == null
                ? "SYSTEM:\"cat >/dev/null\""
                : "EXEC:\"mono " + Path.Combine(Folder, "BmsDevice.exe") + " " + deviceOptions + " --image " + ImagePath + "\"";
            _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " " + peer) { UseShellExecute = false });
            // socat creates the link only after it starts, so this waits up to ten seconds for the
            // link to appear.
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Port), "socat made no pseudo-terminal");
        }

        public void Dispose()
        {
            // Killing socat closes the line. The link and any image are then removed, and
            // File.Delete does nothing for a file that does not exist.
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(Port);
            File.Delete(ImagePath);
        }
    }

    /// <summary>
    /// One BatManageSystem and one MsgBackgroundWorker joined as Update_Window joins them, keeping
    /// what the worker reports.
    /// </summary>
    public sealed class WorkerSession : IDisposable
    {
        public readonly BatManageSystem Bms = new BatManageSystem();
        public readonly MsgBackgroundWorker Worker;
        public readonly List<UpdateInfo.UpdateStep> Steps = new List<UpdateInfo.UpdateStep>();
        public readonly List<int> Progress = new List<int>();
        public readonly List<CmdTimeoutEventArgs> Errors = new List<CmdTimeoutEventArgs>();
        private readonly StringBuilder _output = new StringBuilder();
        private readonly List<MsgFlag> _completed = new List<MsgFlag>();

        public WorkerSession(string startpath)
        {
            // Startpath is static, so each session sets it for every reader.
            Update_Window.Startpath = startpath;
            // Worker text and serial traffic go to one buffer, read through Output, under a lock
            // because the worker may call these callbacks from another thread.
            Worker = new MsgBackgroundWorker(text => Append(text + "\r\n"));
            Worker.SetSerialCommunicationStringOutHandle(Append, text => Append(text + "\r\n"));
            Worker.RaisebkgWorkerTimeoutEvent += (s, e) => { lock (Errors) Errors.Add(e); };
            Worker.RunBackgroundWorkerAsync();
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        private void Append(string text)
        {
            lock (_output) _output.Append(text);
        }

        /// <summary>Sends the message and waits for the worker to complete it.</summary>
        public bool Run(MsgFlag msgFlag, int seconds)
        {
            // The completion callback records the flag. Text goes to the buffer, and progress and
            // update steps go to the locked lists.
            Worker.SendMessage(new RalnovexMessage(msgFlag, Bms, msgFlag.ToString(),
                msg => { lock (_completed) _completed.Add(msg.MsgFlag); },
                (msg, text) => Append(text),
                (msg, progress) => { lock (Progress) Progress.Add(progress); },
                (arg, msg) => { lock (Steps) Steps.Add((UpdateInfo.UpdateStep)arg); }), false);
            // Polls every 100 ms, seconds × 10 times. Remove takes one recorded completion, so two
            // runs of the same flag each need their own.
            for (int i = 0; i < seconds * 10; i++)
            {
                lock (_completed)
                {
                    if (_completed.Remove(msgFlag))
                        return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>PreInitialize, then Connect to the port, then Initialize once connected.</summary>
        public void Connect(string port)
        {
            Assert.True(Run(MsgFlag.PreInitialize, 5));
            Bms.SerialPortName = port;
            Bms.CommRate = 115200;
            // Connect gets 40 seconds, with the collected output as the failure message.
            // Initialize is sent only if the console came up.
            Assert.True(Run(MsgFlag.Connect, 40), Output);
            if (Bms.ConnectState == ConnectState.ConsoleConnected)
            {
                Assert.True(Run(MsgFlag.Initialize, 5));
            }
        }

        public void Dispose()
        {
            if (Bms.ConnectState != ConnectState.ConsoleDisconnected)
            {
                Run(MsgFlag.Disconnect, 10);
            }
            // The running flag is cleared only after the disconnect has been waited for.
            Worker.BkgWorkRunningFlag = false;
        }
    }

    public static class TestFiles
    {
        /// <summary>A .bin of that length with the board info and version where UpdateInfo reads them.</summary>
        public static string MakeBin(string boardInfo, byte major, byte minor, int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length makes images of equal length identical. The board info is
            // zero-padded to its fixed length.
            new Random(length).NextBytes(data);
            data[length - 1] = 0x55;
            byte[] info = new byte[UpdateInfo.BinBoardInfoLen];
            Encoding.ASCII.GetBytes(boardInfo).CopyTo(info, 0);
            info.CopyTo(data, UpdateInfo.BinBoardInfoOffset);
            // The version is stored minor byte first: major 1, minor 3 gives 03 01 00 00, which
            // reads as 0x0103.
            new byte[] { minor, major, 0, 0 }.CopyTo(data, UpdateInfo.BinVersionOffset);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>Loads an update config whose one Item has the given attributes.</summary>
        public static void LoadUpdateConfig(string itemAttributes)
        {
            string path = Path.GetTempFileName();
            // WriteBar and ClearEEprom are fixed to false, and the given attributes follow them in
            // the single Item.
            File.WriteAllText(path, "<UpdateConfig><Item WriteBar=\"false\" ClearEEprom=\"false\" " + itemAttributes + " /></UpdateConfig>");
            UpdateInfo.InitializeUpdateFlags(path);
            File.Delete(path);
        }
    }
}
