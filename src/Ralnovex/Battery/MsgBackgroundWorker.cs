using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using XmlUtilities;
using BatteryView.Utilities;
using BatteryView.Communication;
using BatteryView.Dialogs.WriteBarDlg;
using BatteryView.ChildWindow;
using System.Xml.Linq;
using BatteryView;
using System.IO;
using System.Windows.Forms;
namespace Ralnovex.Battery
{
    public class MsgBackgroundWorker : BackgroundWorker
    {
        private BatteryView.Communication.SerialCommunication m_ralnovexCommand;  
        private BatteryView.DataStorage _ds = new BatteryView.DataStorage();
        private object msglockobj = new object();
        private const int _maxCount = 8;
        private List<RalnovexMessage> _msgList = new List<RalnovexMessage>(_maxCount);
        private bool _bkgWorkRunningFlag = true;
        private XModemData xd;
        int progress = 0;
        int nNakTimes = 0;
        public event EventHandler<CmdTimeoutEventArgs> RaisebkgWorkerTimeoutEvent;
        protected virtual void OnRaisebkgWorkerTimeoutEvent(object sender, CmdTimeoutEventArgs e)
        {
            EventHandler<CmdTimeoutEventArgs> handler = RaisebkgWorkerTimeoutEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public delegate void CurrentTaskOutputHandle(string strMsgDesc);
        public CurrentTaskOutputHandle CurrentTaskOutput { set { _currentTaskOutput = value; } }
        private CurrentTaskOutputHandle _currentTaskOutput;
        public delegate void DebugOutput(string strdebug);
        public DebugOutput _debugout;
        public MsgBackgroundWorker(DebugOutput debug)
            : base()
        {

            DoWork += new DoWorkEventHandler(MsgBackgroundWorker_DoWork);
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(MsgBackgroundWorker_RunWorkerCompleted);
            _debugout = debug;

            m_ralnovexCommand = new BatteryView.Communication.SerialCommunication();
        }

        void MsgBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(MultiLanguages.GetItemName("app_exceptionquit"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }
        }

        private void CmdtimeoutProcess(CmdTimeoutEventArgs e)
        {
            ClearMessageList();
            OnRaisebkgWorkerTimeoutEvent(this,e);
        }
        
        public void SetSerialCommunicationStringOutHandle(CommunicationBase.StringOutputHandle stringoutput, CommunicationBase.StringOutputHandle debugout)
        {
            m_ralnovexCommand.Stringoutputcallback = stringoutput;
            m_ralnovexCommand.Debugoutputcallback = debugout;
        }

        public void ClearMessageList()
        {
            lock (msglockobj)
            {
                _msgList.Clear();
            }
        }

        /// <summary>
        /// Send message if queue is not full, discard new meg and log things if queue is full
        /// </summary>
        public bool SendMessage(RalnovexMessage msg, bool burgency)
        {
            lock (msglockobj)
            {
                if (_msgList.Count < _maxCount)
                {
                    //当传入的消息紧急时，插入消息队列头，否则放入队列尾
                    if (burgency)
                        _msgList.Insert(0, msg);
                    else
                        _msgList.Add(msg);
                    return true;
                }
                else
                {
                    string strMsg=string.Empty;
                    RalnovexMessage[] msgs=_msgList.ToArray();
                    for (int i = 0; i < msgs.Length; i++)
                    {
                        if (msgs[i] != null)
                            strMsg += msgs[i].MsgFlag.ToString() + "\r\n";
                    }
                    _debugout("丢弃消息：\r\n" + msg.MsgFlag.ToString());
                    _debugout("正处理消息：\r\n" + strMsg);
                    return false;
                }
                
            }
        }
        public void RunBackgroundWorkerAsync()
        {
            if (!this.IsBusy)
            {
                RunWorkerAsync();
            }
        }

        public bool BkgWorkRunningFlag 
        { 
            get { return _bkgWorkRunningFlag; } 
            set { _bkgWorkRunningFlag = value; } 
        }

        public List<RalnovexMessage> MsgList
        {
            get { return _msgList; }
        }
        private RalnovexMessage _currentProcessMsg;
        private void MsgBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (_bkgWorkRunningFlag)
            {
                System.Threading.Thread.Sleep(100);
                if (e.Cancel)
                    return;
                //当消息队列中有消息时，取出并做消息响应
                
                if (_msgList.Count > 0)
                {
                    RalnovexMessage msg;
                    lock (msglockobj)
                    {
                        msg = _msgList.First();
                    }
                    if (msg == null)
                    {
                        lock (msglockobj)
                        {
                            _msgList.Remove(msg);
                        }
                        return;
                    }
                    lock (msglockobj)
                    {
                        _currentProcessMsg = msg;
                    }
#if DEBUG
                    BatteryView.ChildWindow.Update_Window.WriteLog( false, ((int)msg.MsgFlag).ToString() );
#endif
                    switch (msg.MsgFlag)
                    {
                        case MsgFlag.SetBarCode:
                            _debugout("Setting BarCode......");
                            OnSetBarCode(msg);
                            break;
                        case MsgFlag.PreInitialize:
                            _debugout("start pre-initializing...");
                            OnPreInitialization(msg);
                            break;
                        case MsgFlag.Initialize:
                            _debugout("start initializing...");
                            OnInitialization(msg);
                            break;
                        case MsgFlag.None:
                            _debugout("do nothing...");
                            break;
                        case MsgFlag.Connect:
                            _debugout("Start connecting...");
                            OnConnectBatMangeSystems(msg);
                            break;
                        case MsgFlag.Disconnect:
                            _debugout("Start disconnecting...");
                            OnDisconnectBatMangeSystems(msg);
                            break;
                        case MsgFlag.UpdateVersion:
                            OnUpdate(msg);
                            _debugout("Do" + msg.strMsgDsc);
                            break;
                        case MsgFlag.ReUpdateVersion:
                            OnReUpdate(msg);
                            _debugout("再次" + msg.strMsgDsc);
                            break;
                    }
                    lock (msglockobj)
                    {
                        _msgList.Remove(msg);
                    }
                }

            }
        }

        private void OnSetBarCode(RalnovexMessage msg)
        {
            PwrCellInfo.BarCodeSetResult = false;

            BatManageSystem batManageSystem = msg.MsgArg as BatManageSystem;
            m_ralnovexCommand.Send(PwrCellInfo.BarCodeSetCmd, 5);
            if (m_ralnovexCommand.Response.Contains("Test result:pass"))
            {
                PwrCellInfo.BarCodeSetResult = true;
            }

            msg.DoMsgProcessComplete(msg);
        }

        private void OnPreInitialization(RalnovexMessage msg)
        {
            string xmlFileName = Update_Window.Startpath + "ConnConfig.xml";

            if (!File.Exists(xmlFileName))
            {
                CmdtimeoutProcess(new CmdTimeoutEventArgs(new Exception(xmlFileName+"\r\n"+MultiLanguages.GetItemName("not_exist"))));
            }
            else
            {
                PreInitilize_LoadConnConfigXml(xmlFileName);

                msg.DoMsgProcessComplete(msg);
            }
              
        }

        private void PreInitilize_LoadConnConfigXml(string filename)
        {
            XmlUtilities.XmlUtilities.LoadXmlFile(filename);
            


            Dictionary<string, string> dictNodeAttri = new Dictionary<string, string>();

            XmlUtilities.XmlUtilities.GetNodesAttrInfos("ShiftConfig", ref dictNodeAttri);
            List<Dictionary<string, string>> listdictNodeAttri = new List<Dictionary<string, string>>();

          

            ConnectInfo.GetShiftInfo(dictNodeAttri);

            dictNodeAttri = new Dictionary<string, string>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("DevInfo", ref dictNodeAttri);
            string val = string.Empty;
            if (XmlUtilities.XmlUtilities.CheckAttriVal(dictNodeAttri, "NameKey", out val, true))
                ConnectInfo.NameKeyString = val;
            else
                ConnectInfo.NameKeyString = "Device name";

            if (XmlUtilities.XmlUtilities.CheckAttriVal(dictNodeAttri, "Command", out val, true))
                ConnectInfo.InfoCommand = val;
            else
                ConnectInfo.InfoCommand = "info";
            
            PwrCellInfo.ListDevInfoDataFieldInfo.Clear();
            List<Dictionary<string, string>> listdictNodeAttriinfo = new List<Dictionary<string, string>>();
            
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("DevInfo", "Item", ref listdictNodeAttriinfo);
            foreach (Dictionary<string, string> item in listdictNodeAttriinfo)
            {
                DataFieldInfo dfi = new DataFieldInfo(item);
                PwrCellInfo.ListDevInfoDataFieldInfo.Add(dfi);
            }
            
        }

        private void OnInitialization(RalnovexMessage msg)
        {
            BatManageSystem batManageSystem = (BatManageSystem)msg.MsgArg;
            
            try
            {
                string xmlFileName=string.Empty;
                string strVal = string.Empty;
                int idx = PwrCellInfo.ListDevInfoDataFieldInfo.FindIndex((field) => field.Key == ConnectInfo.NameKeyString);
                if (idx != -1)
                {
                    DataFieldInfo dfi = PwrCellInfo.ListDevInfoDataFieldInfo[idx];
                    if (dfi.Value != null)
                    {
                        strVal = dfi.Value.ToString();
                        BatManageUnit.DevName = strVal;
                    }
                }
                xmlFileName = Update_Window.Startpath + "UpdateConfig\\" + strVal + "_UpdateConfig.xml";
                if (!File.Exists(xmlFileName))
                {
                    xmlFileName = Update_Window.Startpath + "UpdateConfig.xml";
                }
                UpdateInfo.InitializeUpdateFlags(xmlFileName);
                msg.DoMsgProcessComplete(msg);
                
            }
            catch (Exception ex)
            {
                batManageSystem.ConnectState = ConnectState.ConsoleDisconnected;
                msg.DoProcessOvertime(UpdateInfo.UpdateStep.InitError,msg);
                CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
            }
            
        }

        private void LoadXmlFileInTestItem(string filename)
        {
            XmlTextReader xmlTextReader = null;
           
            try
            {
                string element = null;
                string strAttr = null;
                PwrCellInfo.ListConfigedPwrDataFieldInfo.Clear();
                PwrCellInfo.ListConfigedCellDataFieldInfo.Clear();
                PwrCellInfo.ListConfigedGetPwrSysDataFieldInfo.Clear();
                HistoryGetInfo.ListConfigHisDataFieldInfo.Clear();
                HistoryGetInfo.ListHisDataItemInfo.Clear();

                xmlTextReader = new XmlTextReader(filename);
                while (xmlTextReader.Read())
                {
                    int depth = xmlTextReader.Depth;
                    XmlNodeType xmlNodeType = xmlTextReader.NodeType;
                    
                    if (xmlNodeType == XmlNodeType.Element)
                    {
                        switch (depth)
                        {
                            case 0:
                                break;
                            case 1:

                                element = xmlTextReader.Name;
                                switch (element)
                                {
                                    case "CellConfig":
                                        PwrCellInfo.ConfigCellElementIndex(xmlTextReader);
                                        break;
                                    case "GetpwrSysConfig":
                                        PwrCellInfo.ConfigPwrSysIndex(xmlTextReader);
                                        break;
                                    case "HistoryTitleRowFlag":
                                        break;
                                    case "AdvCurrConfig":
                                        PwrCellInfo.ConfigAdvCurrRgxString(xmlTextReader);
                                        break;
                                }
                                break;
                            case 2:
                                DataFieldInfo dataFieldInfo = new DataFieldInfo();
                                strAttr = element;
                                break;
                        }
                    }
                }
                
                xmlTextReader.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if(xmlTextReader!=null)
                    xmlTextReader.Close();
            }
        }

        private void LoadXmlConfigFile(string filename)
        {
            XmlUtilities.XmlUtilities.LoadXmlFile(filename);
            PwrCellInfo.ListConfigedGetPwrSysDataFieldInfo.Clear();
            List<Dictionary<string, string>> listdictPwrSysDataFieldInfo = new List<Dictionary<string, string>>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("GetpwrSysData", "Item", ref listdictPwrSysDataFieldInfo);
            foreach (Dictionary<string, string> item in listdictPwrSysDataFieldInfo)
            {
                DataFieldInfo dfi = new DataFieldInfo(item);
                PwrCellInfo.ListConfigedGetPwrSysDataFieldInfo.Add(dfi);
            }

            Dictionary<string, string> dictPwrSys = new Dictionary<string, string>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("PwrTitleRowFlag", ref dictPwrSys);
            PwrCellInfo.ConfigPwrTitleRowFlag(dictPwrSys);

            PwrCellInfo.ListConfigedPwrDataFieldInfo.Clear();
            List<Dictionary<string, string>> listdictPwrDataFieldInfo = new List<Dictionary<string, string>>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("Pwr", "Item", ref listdictPwrDataFieldInfo);
            foreach (Dictionary<string, string> item in listdictPwrDataFieldInfo)
            {
                DataFieldInfo dfi = new DataFieldInfo(item);
                PwrCellInfo.ListConfigedPwrDataFieldInfo.Add(dfi);
            }

            PwrCellInfo.ListConfigedCellDataFieldInfo.Clear();
            List<Dictionary<string, string>> listdictCellDataFieldInfo = new List<Dictionary<string, string>>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("GetPwrCellData", "Item", ref listdictCellDataFieldInfo);
            foreach (Dictionary<string, string> item in listdictCellDataFieldInfo)
            {
                DataFieldInfo dfi = new DataFieldInfo(item);
                PwrCellInfo.ListConfigedCellDataFieldInfo.Add(dfi);
            }

            HistoryGetInfo.ListConfigHisDataFieldInfo.Clear();
            List<Dictionary<string, string>> listdictPwrDataFieldInfHis = new List<Dictionary<string, string>>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("History", "Item", ref listdictPwrDataFieldInfHis);
            foreach (Dictionary<string, string> item in listdictPwrDataFieldInfHis)
            {
                DataFieldInfo dfi = new DataFieldInfo(item);
                HistoryGetInfo.ListConfigHisDataFieldInfo.Add(dfi);
            }

            Dictionary<string, string> dictPatternInfo = new Dictionary<string, string>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("HistoryTitleRowFlag", ref dictPatternInfo);
            HistoryGetInfo.ConfigHisDataTitleRowFlag(dictPatternInfo);

        }

        private void OnDisconnectBatMangeSystems(RalnovexMessage msg)
        {
            BatManageSystem batManageSystem = msg.MsgArg as BatManageSystem;
            if (batManageSystem == null)
            {
                    CmdtimeoutProcess(new CmdTimeoutEventArgs(new Exception("Error when get BMS object,BMS object is null")));
            }
            else
            {
                ClearMessageList();
                try
                {
                    if (ConnectInfo.NeedCmdQuit)
                        m_ralnovexCommand.Send(ConnectInfo.QuitCmd);
                }
                catch
                {

                }
                finally
                {
                    m_ralnovexCommand.Dispose();
                    batManageSystem.ConnectState = ConnectState.ConsoleDisconnected;
                }
                msg.DoMsgProcessComplete(msg);
            }
        }
        private void OnConnectBatMangeSystems(RalnovexMessage msg)
        {
            BatManageSystem batManageSystem = msg.MsgArg as BatManageSystem;
            if (batManageSystem == null)
            {
                    CmdtimeoutProcess(new CmdTimeoutEventArgs(new Exception("Error when get BMS object,BMS object is null")));
            }
            else
            {
                batManageSystem.ConnectState = ConnectState.ConsoleConnecting;
                try
                {
                    m_ralnovexCommand.Create(batManageSystem.SerialPortName);
                    _debugout("\r\nportname:" + m_ralnovexCommand.SerialPort.PortName + "\r\nisopen:" + m_ralnovexCommand.SerialPort.IsOpen+"\r\nbaudrate:"+ m_ralnovexCommand.SerialPort.BaudRate);
                    m_ralnovexCommand.ConfigBaudrate(batManageSystem.CommRate);
                    if (UpdateInfo.CancelLastUpdate)
                    {
                        m_ralnovexCommand.Send(new byte[] { 0x03 });
                    }
                    if (UpdateInfo.ImmediateUpdate)
                    {
                        batManageSystem.ConnectState = ConnectState.ConsoleConnected;
                        msg.DoMsgProcessComplete(msg);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    batManageSystem.ConnectState = ConnectState.ConsoleDisconnected;
                    CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.ConnectTimeout, msg);
                    return;
                }
                
                batManageSystem.ConnectState = ConnectState.ConsoleConnecting;
                if (ShifttoConsole(msg, 3, ConnectInfo.TryTime))
                    GetBatteryInfos(msg);

                msg.DoMsgProcessComplete(msg);
            }
        }

        private void GetBatteryInfos(RalnovexMessage msg)
        {
            BatManageSystem batManageSystem = (BatManageSystem)msg.MsgArg;
            for (int i = 0; i < PwrCellInfo.ListDevInfoDataFieldInfo.Count; i++)
            {
                PwrCellInfo.ListDevInfoDataFieldInfo[i].Value = null;
            }
                try
                {
                    m_ralnovexCommand.Send(ConnectInfo.InfoCommand, SerialCommunication.ResponsePattern.Regular, new SerialCommunication.CmdFinishHandle(batManageSystem.CurrScaningBmu.RegoutDeviceInfo), 5,1,1);

                    int idx = PwrCellInfo.ListDevInfoDataFieldInfo.FindIndex((df) => (df.Key == "Barcode"));
                    if (idx != -1)
                    {
                        object val = PwrCellInfo.ListDevInfoDataFieldInfo[idx].Value;
                        if (val != null)
                            UpdateInfo.BarCodeBeforeUpdate = val.ToString();
                        else
                        {
#if DEBUG
                            BatteryView.ChildWindow.Update_Window.WriteLog( false, "Barcode is null" );
#endif
                        }
                    }
                    else
                    {
#if DEBUG
                        BatteryView.ChildWindow.Update_Window.WriteLog( false, "Barcode is null" );
#endif
                    }

                    Regex rgxCoul = new Regex(@"(?<=(Total Coul(\s+)?:(\s+)?))[-0-9]+");
                    m_ralnovexCommand.Send("totalcoul", SerialCommunication.ResponsePattern.Regular, 5, 1);
                    Match rgxMatchCoul = rgxCoul.Match(m_ralnovexCommand.Response);
                    if (rgxMatchCoul.Success)
                    {
                        int coul = -1;
                        if (!int.TryParse(rgxMatchCoul.Value, out coul))
                        {
                            UpdateInfo.PreDevCoul = -1;
                        }
                        else
                        {
                            UpdateInfo.PreDevCoul = coul;
                            UpdateInfo.PreDevCoul /= 1000;
                        }
                    }
                    else
                    {
                        UpdateInfo.PreDevCoul = -1;
                    }

                }
                catch (Exception ex)
                {
                    batManageSystem.ConnectState = ConnectState.ConsoleDisconnected;
                    CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
                    return;
                }
            
            
            batManageSystem.ConnectState = ConnectState.ConsoleConnected;
        }

        private bool ShifttoConsole(RalnovexMessage msg, int interval, int ntrytimes)
        {
            bool result = false;
            while (ntrytimes-- > 0)
            {
                System.Threading.Thread.Sleep(interval * 1000);
                result = ShifttoConsole(msg, ntrytimes == 0);
                if (!result)
                    continue;
                else
                    return true;
            }
            return result;
        }

        private bool ShifttoConsole(RalnovexMessage msg,bool raiseException)
        {
            BatManageSystem batManageSystem = (BatManageSystem)msg.MsgArg;

            try
            {
                //通过发送切换命令(可选的 切换波特率并发送切换波特率的命令，进行设备响应，并按设备响应重新配置波特率)，切换设备到控制台模式
                if (ConnectInfo.NeedShift)
                {
                    m_ralnovexCommand.ConfigBaudrate(ConnectInfo.ShiftBaud);
                    System.Threading.Thread.Sleep(500);
                    m_ralnovexCommand.Send(ConnectInfo.ShiftSeq);
                }
                System.Threading.Thread.Sleep(500);
                m_ralnovexCommand.ConfigBaudrate(batManageSystem.CommRate);
                System.Threading.Thread.Sleep(500);

                //发送连接命令，测试串口是否正常
                for (int i = 0; i < ConnectInfo.ConnectCmd.Count; i++)
                {
                    var item = ConnectInfo.ConnectCmd[i];
                    m_ralnovexCommand.Send(new Regex(item.EndFlag), item.Cmd, item.Timeout,true);
                }

            }
            catch(Exception ex)
            {
                if (!raiseException)
                {
                    return false;
                }
                else
                {
                    if (m_ralnovexCommand.Residue != null)
                    {
                        if (UpdateInfo.RgxUpdataLastError.Any(rgx => rgx.Match(m_ralnovexCommand.Residue).Success))
                        {
                            batManageSystem.ConnectState = ConnectState.LastUpdataError;
                            CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
                            return false;
                        }
                    }
                    if (ex is BatteryView.Exceptions.RalnovexSerailPortException)
                    {

                        BatteryView.Exceptions.RalnovexSerailPortException pse = (BatteryView.Exceptions.RalnovexSerailPortException)ex;
                        if (pse.WillReconnect)
                        {
                            return false;
                        }
                        else if (raiseException)
                        {
                            CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
                            return false;
                        }
                    }
                    if (raiseException)
                    {
                         CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
                         msg.DoProcessOvertime(UpdateInfo.UpdateStep.ConnectTimeout,msg);
                    }
                    return false;
                }
            }
            batManageSystem.ConnectState = ConnectState.ConsoleConnected;
            return true;
        }
        private void OnUpdate(RalnovexMessage msg)
        {
            nNakTimes = 0;
            BatManageSystem batManageSystem = msg.MsgArg as BatManageSystem;
            
            string filename = UpdateInfo.UpdateBinPath;



            m_ralnovexCommand.Send("info", SerialCommunication.ResponsePattern.Regular, new SerialCommunication.CmdFinishHandle(batManageSystem.CurrScaningBmu.RegoutDeviceInfo),5,3,0);
            DataFieldInfo myInfo = PwrCellInfo.ListDevInfoDataFieldInfo.Find( field => ( field.Key == "Barcode" ) );
            if (myInfo != null&&myInfo.Value!=null)
            {
                UpdateInfo.BarCodeBeforeUpdate = myInfo.Value.ToString();
            }
            
            
            
            msg.DoProcessOvertime(UpdateInfo.UpdateStep.BeforeStart,_currentProcessMsg);
            
            this.xd = new XModemData();
            
            string strDevName = string.Empty;
            string strBoardType = string.Empty;
            string strErrorinfo = string.Empty;
            int idx = PwrCellInfo.ListDevInfoDataFieldInfo.FindIndex((field) => field.Key == ConnectInfo.NameKeyString);
            
            if (idx != -1)
            {
                DataFieldInfo dfi = PwrCellInfo.ListDevInfoDataFieldInfo[idx];
                if (dfi.Value != null)
                {
                    strDevName = dfi.Value.ToString();
                    BatManageUnit.DevName = strDevName;
                }
                else
                {
#if DEBUG
                    BatteryView.ChildWindow.Update_Window.WriteLog( false, strDevName + " is not exist");
#endif
                }
            }

            strBoardType = string.Empty;
            idx = PwrCellInfo.ListDevInfoDataFieldInfo.FindIndex((field) => field.Key == "Board");
            if (idx != -1)
            {
                DataFieldInfo dfi = PwrCellInfo.ListDevInfoDataFieldInfo[idx];
                if (dfi.Value != null)
                {
                    strBoardType =  dfi.Value.ToString() ;
                }
                else
                {
#if DEBUG
                    BatteryView.ChildWindow.Update_Window.WriteLog( false, strBoardType + " is not exist" );
#endif
                }
            }
            else
                    {
#if DEBUG
                        BatteryView.ChildWindow.Update_Window.WriteLog( false, strBoardType + " is not exist" );
#endif
                    }

            strErrorinfo = string.Empty;
            if (!this.xd.Fill(filename, strBoardType, strDevName, ref strErrorinfo))
            {

                    UpdateInfo.UpdateErrorInfo = strErrorinfo;
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                    
            }
            else
            {

                UpdateInfo.UpdateErrorInfo = strErrorinfo;
                msg.DoProcessOvertime(UpdateInfo.UpdateStep.BinSelected, msg);

                int n = this.xd.Xmodem.Count();
                UpdateInfo.pktNum = n;
                msg.DoReportProgress(msg, 0);

                m_ralnovexCommand.StartLog = true;

                int i = 0;
                bool flag = true;

                while (!m_ralnovexCommand.CheckSerialPortString(UpdateInfo.StrUpdataStart))
                {
                    Thread.Sleep(1);
                    if (i > 15000)
                    {
                        flag = false;
                        break;
                    }
                    if (i % 5000 == 0)
                    {
                        m_ralnovexCommand.Send(UpdateInfo.Command);
                    }
                    i++;
                }

                if (!flag)
                {
                    UpdateInfo.UpdateErrorInfo = "Not receive flag to trans the first packet.";
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                    
                }
                else
                {

                    _debugout("update starts");
                    if (batManageSystem.CommRate != UpdateInfo.BaudRate)
                        m_ralnovexCommand.ConfigBaudrate(UpdateInfo.BaudRate);
                    System.Threading.Thread.Sleep(1000);

                    UpdateInfo.BinTransFlag bintransflag;
                    bintransflag = TransBinFile(msg, n);
                    if (bintransflag == UpdateInfo.BinTransFlag.Finish)
                    {
                        m_ralnovexCommand.ResetSerialPortEvent();
                        _debugout( "发送升级文件完成标记，不等待完成确认标志" );
                        DoUpdataFinish(msg);
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.Complete, msg);
                        msg.DoReportProgress(msg, 100);
                        msg.DoMsgProcessComplete(msg);
                    }
                }
            }
        }

        private void OnReUpdate(RalnovexMessage msg)
        {
            nNakTimes = 0;
            string errinfo = string.Empty;
            BatManageSystem batManageSystem = msg.MsgArg as BatManageSystem;
            m_ralnovexCommand.ResetSendResult();
            string filename = UpdateInfo.UpdateBinPath;

            this.xd = new XModemData();
            if (!this.xd.Fill(filename,null,null,ref errinfo))
            {
                UpdateInfo.UpdateErrorInfo = errinfo;
                msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                return;
            }
            int n = this.xd.Xmodem.Count();
            UpdateInfo.pktNum = n;

            msg.DoReportProgress(msg, 0);
            Thread.Sleep(100);
            _debugout("Onreupdate 执行");

            m_ralnovexCommand.StartLog = true;
            int i = 0;
            Regex rgxPreStart = new Regex("C" + UpdateInfo.NAK);
            Regex rgxStart = new Regex(@"Program start");

            string strPreStart = @"C" + UpdateInfo.NAK;
            string strStart = @"Program start";
            bool flagEnterBootLoader = false;
            while (true)
            {
                if (i > 5000)
                {
                    break;
                }
                m_ralnovexCommand.Send("ralnovex");

                if (m_ralnovexCommand.CheckSerialPortString(strStart))
                {
                    
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.PreStart, msg);
                    _debugout("prestart:\r\n" + m_ralnovexCommand.Response);
                    flagEnterBootLoader = true;
                    break;
                }
                i++;
            }
            _debugout("after prestart:\r\n" + i.ToString());

            DateTime predatetime = System.DateTime.Now;
            if (!flagEnterBootLoader)
            {
                UpdateInfo.UpdateErrorInfo = "Fail to get into bootloader mode";
                msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                
            }
            else
            {
                

                i = 0;
                bool flagfirstpack = true;
                while (!m_ralnovexCommand.CheckSerialPortString(UpdateInfo.StrUpdataStart))
                {
                    Thread.Sleep(1);
                    if (i > 15000)
                    {
                        flagfirstpack = false;
                        break;
                    }
                    i++;
                }

                string interval = DateTime.Now.Subtract(predatetime).TotalMilliseconds.ToString();
                _debugout("after wait:\r\n" + interval);

                UpdateInfo.BinTransFlag bintransflag;

                if (!flagfirstpack)
                {
                    UpdateInfo.UpdateErrorInfo = "Not receive flag to trans the first packet.";
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);

                }
                else
                {
                    bintransflag= TransBinFile(msg, n);
                    if (bintransflag == UpdateInfo.BinTransFlag.Finish)
                    {
                        msg.DoReportProgress(msg, 80);
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.FileFinished, msg);
                        m_ralnovexCommand.ResetSerialPortEvent();
                        _debugout( "等待全部升级完成的标志" );
                        if (m_ralnovexCommand.WaitSerialPortEvent(UpdateInfo.RgxUpdataFinish, UpdateInfo.WaitFinishUpdateTimeout * 1000))
                        {
                            DoUpdataFinish(msg);
                        }
                        else
                        {
                            msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                            return;
                        }
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.Complete, msg);
                        msg.DoReportProgress(msg, 100);
                        msg.DoMsgProcessComplete(msg);
                    }
                }
            }
        }

        #region 发送数据包

        private UpdateInfo.BinTransFlag TransBinFile(RalnovexMessage msg, int n)
        {
            UpdateInfo.PackageTransFlag packagetransflag = UpdateInfo.PackageTransFlag.ACK;
            for (int i = 0; i < n; i++)
            {
                UpdateInfo.CurrentPackageIdx = i;
                if (i == 1)
                {
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.Start, _currentProcessMsg);
                }
                byte[] frame = this.xd.Xmodem[i].Frame;

                progress = (i + 1) * 70 / n;
                Thread.Sleep(UpdateInfo.PacketIntervalTime);
                if (i == 0)
                {
                    packagetransflag = SendPackage(msg, frame,10);
                }
                else
                {
                    packagetransflag = SendPackage(msg, frame, UpdateInfo.WaitPacketTimeout);
                }

                nNakTimes = 0;
                if (packagetransflag == UpdateInfo.PackageTransFlag.ACK)
                {
                    msg.DoReportProgress(msg, progress);
                }
                else
                {
                    UpdateInfo.PackageTransFlag packag = UpdateInfo.PackageTransFlag.NAK;
                    do
                    {
                        packag = SendPackage(msg, frame, UpdateInfo.WaitPacketTimeout);
                        if (packag == UpdateInfo.PackageTransFlag.UpdateAgain)
                        {
                            msg.DoProcessOvertime(UpdateInfo.UpdateStep.ErrorRetry, msg);
                            return UpdateInfo.BinTransFlag.Unknown;
                        }
                        else if (packag == UpdateInfo.PackageTransFlag.BackSystem)
                        {
                            msg.DoProcessOvertime(UpdateInfo.UpdateStep.BacktoSystem, msg);
                            return UpdateInfo.BinTransFlag.Unknown;
                        }
                        else if (packag == UpdateInfo.PackageTransFlag.PortError)
                        {
                            msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                            return UpdateInfo.BinTransFlag.Unknown;
                        }
                        else
                        {
                            nNakTimes++;
                            if (nNakTimes > UpdateInfo.ResendCount)
                            {
                                msg.DoProcessOvertime(UpdateInfo.UpdateStep.Fail, msg);
                                CmdtimeoutProcess(new CmdTimeoutEventArgs(new Exception("try " + UpdateInfo.ResendCount + " times to send data package and then timeout!")));
                                return UpdateInfo.BinTransFlag.Timeout;
                            }
                            else
                            {
                                UpdateInfo.PackageTryCount = nNakTimes;
                                msg.DoProcessOvertime(UpdateInfo.UpdateStep.ReSend, msg);
                            }
                        }

                    }
                    while (packag != UpdateInfo.PackageTransFlag.ACK);
                }
            }
            try
            {
                m_ralnovexCommand.Send(UpdateInfo.Eot);
            }
            catch
            {
                CmdtimeoutProcess(new CmdTimeoutEventArgs(new Exception("fail to send Eot after bin file is transmitted")));
                
                return UpdateInfo.BinTransFlag.EotFail;
            }
            msg.DoReportProgress(msg, 79);
            _debugout( "所有帧发送完成，发送结束符号." );
            msg.DoProcessOvertime(UpdateInfo.UpdateStep.BinFinished, msg);

            return UpdateInfo.BinTransFlag.Finish;

        }

        private UpdateInfo.PackageTransFlag SendPackage(RalnovexMessage msg,byte[] frame,int timeout)
        {
            UpdateInfo.PackageTransFlag packagetransflag;
            try
            {
                m_ralnovexCommand.Send(frame, SerialCommunication.ResponsePattern.UpdateProcess, timeout);
            }
            catch (Exception e)
            {
                if (m_ralnovexCommand.CmdSendResult == SendResult.Send_PortError)
                {
                    CmdtimeoutProcess(new CmdTimeoutEventArgs(e));
                    packagetransflag = UpdateInfo.PackageTransFlag.PortError;
                    return packagetransflag;
                }
                if (m_ralnovexCommand.CmdSendResult == SendResult.Send_WaitPatternTimeout)
                {

                    if (UpdateInfo.RgxUpdataLastError.Any(rgx => rgx.Match(m_ralnovexCommand.Residue).Success))
                    {
                        m_ralnovexCommand.CmdSendResult = SendResult.Send_Success;
                        _debugout("retry");
                        m_ralnovexCommand.ClearResidue();
                        packagetransflag = UpdateInfo.PackageTransFlag.UpdateAgain;
                        return packagetransflag;
                    }
                    else if (UpdateInfo.RgxBackSystem.Any(rgx => rgx.Match(m_ralnovexCommand.Residue).Success))
                    {
                        _debugout("back to system");
                        m_ralnovexCommand.ClearResidue();
                        packagetransflag = UpdateInfo.PackageTransFlag.BackSystem;
                        return packagetransflag;
                    }
                    _debugout("send package timeout");
                    packagetransflag = UpdateInfo.PackageTransFlag.NAK;
                    return packagetransflag;
                }
            }

            if (m_ralnovexCommand.Response.Contains(UpdateInfo.NAK))
            {
                _debugout("nak");
                packagetransflag = UpdateInfo.PackageTransFlag.NAK;
            }
            else if (m_ralnovexCommand.Response.Contains(UpdateInfo.ACK))
            {
                packagetransflag = UpdateInfo.PackageTransFlag.ACK;
            }
            else if (m_ralnovexCommand.Response.Contains(UpdateInfo.CANCEL))
            {
                packagetransflag = UpdateInfo.PackageTransFlag.CAN;
            }
            else
            {
                _debugout("Unkown error:\r\nresponse:"+m_ralnovexCommand.Response+"\r\nresidue:"+m_ralnovexCommand.Residue+"\r\nsendresult:"+m_ralnovexCommand.CmdSendResult.ToString() );
                packagetransflag = UpdateInfo.PackageTransFlag.UnKnown;
            }

            return packagetransflag;
        }

        

        private void DoUpdataFinish(RalnovexMessage msg)
        {
            BatManageSystem batManageSystem = (BatManageSystem)msg.MsgArg;
            batManageSystem.ConnectState = ConnectState.ConsoleDisconnected;



            try
            {
                // 升级完成之后再次切换到控制台模式
                if (!ShifttoConsole(msg, 3,UpdateInfo.ConnectCount))
                {
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.ConnectFailAfterUpdate, msg);
                    return;
                }
                msg.DoProcessOvertime(UpdateInfo.UpdateStep.ConnectedAfterUpdate, msg);

                _debugout("升级完成后再次切换到控制台模式.");


                if (UpdateInfo.WillClrEEprom)
                {
                    // 清除EEPRom映射关系
                    m_ralnovexCommand.Send(UpdateInfo.ClearEEpromCommand, SerialCommunication.ResponsePattern.Regular, 5, 1);
                    if (m_ralnovexCommand.Response.Contains(UpdateInfo.ClearEEpromCommandFlag))
                    {
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.EEPRClr, msg);
                    }
                    else
                    {
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.FailEEPClr, msg);
                    }

                    msg.DoReportProgress(msg, 85);

                    _debugout("升级完成后设备清除EEPRom.");

                    // 重启BMU
                    m_ralnovexCommand.Send(UpdateInfo.ResetCommand);

                    _debugout("清除EEPRom后,设备重启.");

                    msg.DoReportProgress(msg, 90);
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.Reset, msg);
                    // 重启BMU后，需要在切换一次到控制台模式
                    batManageSystem.ConnectState = ConnectState.ConsoleDisconnected;
                    if (!ShifttoConsole(msg, 3, UpdateInfo.ConnectCount))
                    {
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.ConnectFailAfterEEPClr, msg);
                        return ;
                    }
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.ConnectedAfterEEPClr, msg);

                }

                if (UpdateInfo.WriteBar)
                {
                    // 写入条形码
                    string orderWriteBarCode = string.Empty;
                    if (string.IsNullOrEmpty(UpdateInfo.BarCodeBeforeUpdate))
                    {
                        // The dialog is shown on the window's thread when there is a window.
                        Form window = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                        Func<string> askSerialNumber = () =>
                        {
                            WriteBarDlg dlg = new WriteBarDlg();
                            return DialogResult.OK == dlg.ShowDialog(window) ? dlg.SerailNumber : null;
                        };
                        string serialNumber = window == null ? askSerialNumber() : (string)window.Invoke(askSerialNumber);
                        if (serialNumber != null)
                        {
                            orderWriteBarCode = UpdateInfo.WriteBarCommand + " " + serialNumber;
                        }
                    }
                    else
                    {
                        orderWriteBarCode = UpdateInfo.WriteBarCommand + " " + UpdateInfo.BarCodeBeforeUpdate;
                    }
                    

                    m_ralnovexCommand.Send(orderWriteBarCode, SerialCommunication.ResponsePattern.Regular, 5, 1);
                    if (m_ralnovexCommand.Response.Contains(UpdateInfo.WriteBarCommandFlag))
                    {
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.WriteBarCode, msg);
                    }
                    else
                    {
                        msg.DoProcessOvertime(UpdateInfo.UpdateStep.FailWriteBarCode, msg);
                    }

                }
                else
                {
                    // 没有要求写入条形码
                    msg.DoProcessOvertime(UpdateInfo.UpdateStep.WriteNoBarCode, msg);
                }


                GetBatteryInfos(msg);
                
                
            }
            catch (Exception ex)
            {
                CmdtimeoutProcess(new CmdTimeoutEventArgs(ex));
            }
            Thread.Sleep(1000);
        }


        #endregion
    }
}
