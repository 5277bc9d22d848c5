/*
 * Builds its controls in code, turns each button press into a RalnovexMessage sent to the one
 * MsgBackgroundWorker, and shows the results that come back through the message's callbacks.
 * Handlers first put their inputs on the shared _bms object or on the static UpdateInfo and
 * PwrCellInfo fields, then send the message. The worker is created and started in OnLoad, so
 * SendMessage only works once OnLoad has run. Completion callbacks can send further messages: a
 * Connect that reaches ConsoleConnected sends Initialize.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using BatteryView.Communication;
using BatteryView.Dialogs.WriteBarDlg;
using BatteryView.Utilities;
using EquipmentTest.Utilities;
using Ralnovex.Battery;

namespace BatteryView.ChildWindow
{
    /// <summary>
    /// The main window: it connects to the device, shows its information and updates its
    /// firmware through one MsgBackgroundWorker. The worker's callbacks come on its own thread and
    /// are handed to the window with BeginInvoke.
    /// </summary>
    public class Update_Window : Form
    {
        /// <summary>
        /// The program's folder with a trailing backslash; the config files are read from here.
        /// </summary>
        public static string Startpath = Application.StartupPath + "\\";

        /// <summary>
        /// One static writer shared by every WriteLog call, so all log lines go through the same
        /// DataSerializer.
        /// </summary>
        private static DataSerializer _logWriter = new DataSerializer();

        /// <summary>
        /// One device object shared by every message this window sends; OnConnectClick sets its
        /// port and baud rate before Connect.
        /// </summary>
        private BatManageSystem _bms = new BatManageSystem();
        /// <summary>
        /// Null until OnLoad; calling SendMessage before then throws NullReferenceException.
        /// </summary>
        private MsgBackgroundWorker _worker;

        private ComboBox _cmbPort = new ComboBox { Left = 50, Top = 12, Width = 220 };
        /// <summary>
        /// The combo box also takes typed text, so OnConnectClick parses whatever is in Text rather
        /// than only the listed rates.
        /// </summary>
        private ComboBox _cmbBaud = new ComboBox { Left = 320, Top = 12, Width = 90, Text = "115200" };
        private CheckBox _chkCancelLastUpdate = new CheckBox { Text = "Cancel last update", Left = 12, Top = 44, Width = 150 };
        private CheckBox _chkImmediateUpdate = new CheckBox { Text = "Immediate update", Left = 170, Top = 44, Width = 150 };
        private CheckBox _chkClrEEprom = new CheckBox { Text = "Clear EEPROM", Left = 330, Top = 44, Width = 130 };
        private TextBox _txtBinPath = new TextBox { Left = 70, Top = 78, Width = 340 };
        private TextBox _txtDevInfo = new TextBox { Left = 12, Top = 112, Width = 260, Height = 330, Multiline = true, ReadOnly = true };
        private TextBox _txtOutput = new TextBox { Left = 282, Top = 112, Width = 466, Height = 330, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private ProgressBar _progressBar = new ProgressBar { Left = 12, Top = 452, Width = 736, Height = 20 };
        private Label _lblStatus = new Label { Left = 12, Top = 480, Width = 736, Text = "Ready" };

        public Update_Window()
        {
            Text = "BatteryView";
            ClientSize = new System.Drawing.Size(760, 505);

            // With no serial ports nothing is selected, and Connect sends an empty port name.
            _cmbPort.Items.AddRange(SerialPort.GetPortNames());
            if (_cmbPort.Items.Count > 0)
            {
                _cmbPort.SelectedIndex = 0;
            }
            _cmbBaud.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });

            // Each check box writes its static UpdateInfo flag on every change. This includes the
            // change made in code after Initialize, so the device's ClearEEprom value also lands
            // in WillClrEEprom.
            _chkCancelLastUpdate.CheckedChanged += (s, e) => UpdateInfo.CancelLastUpdate = _chkCancelLastUpdate.Checked;
            _chkImmediateUpdate.CheckedChanged += (s, e) => UpdateInfo.ImmediateUpdate = _chkImmediateUpdate.Checked;
            _chkClrEEprom.CheckedChanged += (s, e) => UpdateInfo.WillClrEEprom = _chkClrEEprom.Checked;

            // Controls are placed at fixed pixel positions; the client size set above is sized to
            // fit them.
            Controls.AddRange(new Control[] {
                new Label { Text = "Port:", Left = 12, Top = 15, Width = 38 }, _cmbPort,
                new Label { Text = "Baud:", Left = 280, Top = 15, Width = 40 }, _cmbBaud,
                NewButton("Connect", 425, 11, OnConnectClick),
                NewButton("Disconnect", 510, 11, (s, e) => SendMessage(MsgFlag.Disconnect, "disconnect")),
                _chkCancelLastUpdate, _chkImmediateUpdate, _chkClrEEprom,
                NewButton("Write barcode", 510, 41, OnWriteBarCodeClick, 100),
                new Label { Text = "Bin file:", Left = 12, Top = 81, Width = 58 }, _txtBinPath,
                NewButton("Browse...", 425, 76, OnBrowseClick),
                NewButton("Update", 510, 76, (s, e) => StartUpdate(MsgFlag.UpdateVersion, "update")),
                NewButton("Re-update", 595, 76, (s, e) => StartUpdate(MsgFlag.ReUpdateVersion, "re-update")),
                _txtDevInfo, _txtOutput, _progressBar, _lblStatus });
        }

        /// <summary>
        /// Appends the text as one line to the log file in Startpath; newFile starts the file
        /// afresh.
        /// </summary>
        public static void WriteLog(bool newFile, string text)
        {
            string logFileName = Startpath + "BatteryView.log";
            // Only a request for a new file deletes the old one; otherwise the text is added to
            // the existing log.
            if (newFile && File.Exists(logFileName))
            {
                File.Delete(logFileName);
            }
            _logWriter.SaveLogDataToTxt(text, logFileName);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // AppendLine is the worker's line output, so its messages end up in _txtOutput through
            // InvokeOnWindow.
            _worker = new MsgBackgroundWorker(AppendLine);
            _worker.SetSerialCommunicationStringOutHandle(AppendText, AppendLine);
            // Subscribed before the worker is started by the next line.
            _worker.RaisebkgWorkerTimeoutEvent += OnWorkerTimeout;
            _worker.RunBackgroundWorkerAsync();
            // The first message sent. Its completion only updates the status, to "Configuration
            // loaded".
            SendMessage(MsgFlag.PreInitialize, "pre-initialize");
        }

        private Button NewButton(string text, int left, int top, EventHandler click, int width = 80)
        {
            Button button = new Button { Text = text, Left = left, Top = top, Width = width };
            button.Click += click;
            return button;
        }

        private void SendMessage(MsgFlag msgFlag, string strMsgDsc)
        {
            // Every message carries the same callbacks. Its text callback drops the message and
            // appends the raw text with no added line break.
            _worker.SendMessage(new RalnovexMessage(msgFlag, _bms, strMsgDsc,
                OnMsgProcessComplete, (msg, text) => AppendText(text), OnReportProgress, OnProcessOvertime), false);
        }

        private void InvokeOnWindow(Action action)
        {
            // BeginInvoke throws InvalidOperationException while the handle does not exist, so
            // updates that come before the handle or after disposal are dropped instead.
            if (IsHandleCreated && !IsDisposed)
            {
                // BeginInvoke returns without waiting, so the worker thread is not blocked by the
                // UI. Queued actions run in the order they were posted.
                BeginInvoke(action);
            }
        }

        private void AppendText(string text)
        {
            InvokeOnWindow(() => _txtOutput.AppendText(text));
        }

        private void AppendLine(string text)
        {
            // A multiline TextBox breaks lines on "\r\n".
            AppendText(text + "\r\n");
        }

        private void SetStatus(string text)
        {
            InvokeOnWindow(() => _lblStatus.Text = text);
            // Every status change is also written to the output box, which keeps a running record
            // of the states.
            AppendLine(text);
        }

        private void OnConnectClick(object sender, EventArgs e)
        {
            int baudrate;
            // A non-numeric rate such as "abc" shows a message box and sends nothing.
            if (!int.TryParse(_cmbBaud.Text, out baudrate))
            {
                MessageBox.Show("The baud rate must be a number.");
                return;
            }
            _bms.SerialPortName = _cmbPort.Text;
            _bms.CommRate = baudrate;
            SetStatus("Connecting to " + _bms.SerialPortName + "...");
            SendMessage(MsgFlag.Connect, "connect");
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Firmware (*.bin)|*.bin|All files (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _txtBinPath.Text = dlg.FileName;
                }
            }
        }

        private void StartUpdate(MsgFlag msgFlag, string strMsgDsc)
        {
            // Only an empty path is refused here; the file itself is not checked before the
            // message is sent.
            if (string.IsNullOrEmpty(_txtBinPath.Text))
            {
                MessageBox.Show("Select a .bin file first.");
                return;
            }
            // The path travels through static UpdateInfo rather than through the message.
            UpdateInfo.UpdateBinPath = _txtBinPath.Text;
            // Reset so that a second update starts from an empty bar.
            _progressBar.Value = 0;
            SendMessage(msgFlag, strMsgDsc);
        }

        private void OnWriteBarCodeClick(object sender, EventArgs e)
        {
            using (WriteBarDlg dlg = new WriteBarDlg())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // For example, if WriteBarCommand is "setbar" and the entered serial is
                    // "SN0001", the command becomes "setbar SN0001". An empty serial leaves a
                    // trailing space.
                    PwrCellInfo.BarCodeSetCmd = UpdateInfo.WriteBarCommand + " " + dlg.SerailNumber;
                    SendMessage(MsgFlag.SetBarCode, "set barcode");
                }
            }
        }

        private void ShowDevInfo()
        {
            // Builds the text on the calling thread and hands only the finished string to the
            // window.
            StringBuilder sb = new StringBuilder();
            foreach (DataFieldInfo dfi in PwrCellInfo.ListDevInfoDataFieldInfo)
            {
                sb.AppendLine(dfi.Key + ": " + dfi.Value);
            }
            sb.AppendLine("Total coulomb: " + UpdateInfo.PreDevCoul);
            string text = sb.ToString();
            InvokeOnWindow(() => _txtDevInfo.Text = text);
        }

        /// <summary>
        /// Flags not listed in the switch are ignored.
        /// </summary>
        private void OnMsgProcessComplete(RalnovexMessage msg)
        {
            switch (msg.MsgFlag)
            {
                case MsgFlag.PreInitialize:
                    SetStatus("Configuration loaded");
                    break;
                case MsgFlag.Connect:
                    // Three outcomes: connected, a device whose last update failed, or anything
                    // else shown as not connected.
                    if (_bms.ConnectState == ConnectState.ConsoleConnected)
                    {
                        SetStatus("Connected");
                        // Initialize is only sent after a ConsoleConnected result, so device info
                        // is read only from a connected console.
                        SendMessage(MsgFlag.Initialize, "initialize");
                    }
                    else if (_bms.ConnectState == ConnectState.LastUpdataError)
                    {
                        SetStatus("The last update of the device failed: re-update it");
                    }
                    else
                    {
                        SetStatus("Not connected");
                    }
                    break;
                case MsgFlag.Initialize:
                    // Read into a local before posting, so the window gets the value as it was
                    // when the message completed.
                    bool clearEEprom = UpdateInfo.ClearEEprom;
                    InvokeOnWindow(() => _chkClrEEprom.Checked = clearEEprom);
                    ShowDevInfo();
                    break;
                case MsgFlag.UpdateVersion:
                case MsgFlag.ReUpdateVersion:
                    ShowDevInfo();
                    break;
                case MsgFlag.SetBarCode:
                    SetStatus(PwrCellInfo.BarCodeSetResult ? "Barcode written" : "Fail to write the barcode");
                    break;
                case MsgFlag.Disconnect:
                    SetStatus("Disconnected");
                    break;
            }
        }

        private void OnReportProgress(RalnovexMessage msg, int progress)
        {
            // ProgressBar.Value throws ArgumentOutOfRangeException outside its default 0..100
            // range, so the value is clamped. A report of 130 shows as 100 and -5 as 0.
            InvokeOnWindow(() => _progressBar.Value = Math.Max(0, Math.Min(100, progress)));
        }

        private void OnProcessOvertime(object msgArg, RalnovexMessage msg)
        {
            // msgArg must be an UpdateInfo.UpdateStep; any other type throws InvalidCastException
            // here.
            UpdateInfo.UpdateStep step = (UpdateInfo.UpdateStep)msgArg;
            string text = "Update step: " + step;
            // Fail adds the error text and ReSend adds the retry count, for example "Update step:
            // ReSend 3". Other steps show only their name.
            if (step == UpdateInfo.UpdateStep.Fail)
            {
                text += " (" + UpdateInfo.UpdateErrorInfo + ")";
            }
            else if (step == UpdateInfo.UpdateStep.ReSend)
            {
                text += " " + UpdateInfo.PackageTryCount;
            }
            SetStatus(text);
        }

        private void OnWorkerTimeout(object sender, CmdTimeoutEventArgs e)
        {
            // A RalnovexException shows its Description, or the wrapped exception's message when
            // Description is null. Other exceptions show their Message, and a null EventArgs shows
            // nothing.
            BatteryView.Exceptions.RalnovexException error = e.EventArgs as BatteryView.Exceptions.RalnovexException;
            if (error != null)
            {
                SetStatus("Error: " + (error.Description ?? error.OriginalException.Message));
            }
            else if (e.EventArgs != null)
            {
                SetStatus("Error: " + e.EventArgs.Message);
            }
        }
    }
}
