/*
 * Holds the message object that carries a command flag, its argument and its callbacks through
 * processing, plus timeout event data and an Xmodem frame builder. CreateMessage on an existing
 * message passes the same callbacks to the new one. WriteBuffer keeps reply text for Response and
 * hands each piece straight to DoOutput.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using System.IO.Ports;

using BatteryView.Communication;
using BatteryView.Utilities;
using Ralnovex.Battery;

namespace Ralnovex.Battery
{
    public interface IBms
    {
        void DoNothing();
    }

/// <summary>
/// The dt field is stamped with the local time at the moment these args are created.
/// </summary>
public class BkgWorkerTimeoutArgs : EventArgs
    {
        public MsgFlag MsgFlag;

        public string strDescrib;

        public DateTime dt;

        public BkgWorkerTimeoutArgs(MsgFlag MsgFlag,string strDescrib)
        {
            this.MsgFlag = MsgFlag;

            this.strDescrib = strDescrib;

            dt = DateTime.Now;
        }
    }

    #region -Message Define-
    /// <summary>
    /// None comes first, so it is the zero value and the default of an unset MsgFlag field; the
    /// rest take consecutive values in listed order, so inserting a member renumbers every later
    /// one.
    /// </summary>
    public enum MsgFlag
    {
        None,
        //============Msg============
        SetBarCode,
        //============Term============
        PreInitialize,
        Initialize,

        ScanOpt,
        CreateExcel,
        Console,

        Connect,
        Reconnect,

        Shift2Dev,
        Shut,
        Disconnect,

        DeviceInfo,

        // scan task
        UpdateBatteryModuleData,
        UpdateBatteryData, 
        UpdateVersion,
        ReUpdateVersion,

        ConfigRS485Rate,

        GetBatteryProtectPreferences,
        GetBatteryControl ,

        SetBatteryProtectPreference ,

        // protection
        GetProtectionStaus,
        SetProtectEnable,

        // history data info
        GetHistoryData,


        // history data (UI)
        GetHistoryItem,
        GetUnitDataItem,

        GetHistoryDataNumber,        
        GetHistoryTotalCount,
        // clear & chg_text
        DeleteAllHistory,

        // misc
        SendCommandLine,

        // Scan Task
        ScanModule,
        GetPwrs,
        GetCells,

        // 相关反馈界面：控制台重新登录提示
        ReLogin,

        //控制台
        SetParam,
        RefreshConfig,
        SaveConfig,

        Shift2Master,
        SaveHisData,
        
        DefaultConfig,

        SetProtection,
        RefreshProtection,

        DefaultProtection,

        EquipmentTest,

        ShifttoConsole,
        SmartEnd,
    }

    public class RalnovexMessage
    {
        public MsgFlag MsgFlag;
        public Object MsgArg;

        public DateTime MsgTime;

        public string strMsgDsc;

        public delegateResponseOutput DoOutput;
        public ReportProgress DoReportProgress;
        public MsgProcessComplete DoMsgProcessComplete;
        public MsgProcessOvertime DoProcessOvertime;

        string _buffer;

        public RalnovexMessage()
        {

        }

        public string Response
        {
            get
            {
                return _buffer;
            }
        }

        /// <summary>
        /// Uses the parameterless constructor, so the new message's MsgTime stays at
        /// DateTime.MinValue and its buffer is null rather than empty until WriteBuffer or
        /// ClearBuffer runs.
        /// </summary>
        public RalnovexMessage CreateMessage(MsgFlag MsgFlag, Object MsgArg,string strMsgDsc)
        {
            RalnovexMessage msg = new RalnovexMessage();

            msg.DoMsgProcessComplete += this.DoMsgProcessComplete;

            msg.DoOutput += this.DoOutput;

            msg.DoReportProgress += this.DoReportProgress;
            msg.DoProcessOvertime += this.DoProcessOvertime;

            msg.MsgFlag = MsgFlag;

            msg.MsgArg = MsgArg;

            msg.strMsgDsc = strMsgDsc;

            return msg;

        }

        /// <summary>
        /// DoOutput is invoked without a null check, so a handler must be attached before the first
        /// call; appending to a null buffer yields just str.
        /// </summary>
        public void WriteBuffer(string str)
        {
            _buffer += str;
            DoOutput(this, str);
        }

        public RalnovexMessage(MsgFlag MsgFlag, Object MsgArg,string strMsgDsc,
            MsgProcessComplete DoMsgProcessComplete,
            delegateResponseOutput DoOutput, ReportProgress DoReportProgress, MsgProcessOvertime DoProcessOvertime)
        {
            this.MsgTime = DateTime.Now;

            this.MsgFlag = MsgFlag;

            this.MsgArg = MsgArg;

            this.strMsgDsc = strMsgDsc;

            this.DoMsgProcessComplete += DoMsgProcessComplete;

            this.DoOutput += DoOutput;

            this.DoReportProgress += DoReportProgress;
            this.DoProcessOvertime += DoProcessOvertime;

            this._buffer = String.Empty;

        }

        public void ClearBuffer()
        {
            _buffer = String.Empty;
        }

        public delegate void ReportProgress(RalnovexMessage msg, int progress);

        public delegate void Output(RalnovexMessage msg, string text);

        public delegate void MsgProcessComplete(RalnovexMessage msg);

        public delegate void MsgProcessOvertime(Object msgArg, RalnovexMessage msg);
    }

    #endregion
    #region -Xmodem XMP_DATA-
    public struct XmodemFrame
    {
        /// <summary>
        /// 帧格式：数据帧[SOH][FrameNum][255-FrameNum][data*128][chksum]
        /// </summary>
        const byte _soh = 0x01;
        public byte _pktNum;//包号，从1开始
        /// <summary>
        /// Not derived by the struct; the caller must set it to 255 minus _pktNum, e.g. 254 for
        /// packet 1.
        /// </summary>
        public byte _pktNumCp;//包号补，255减包号，255-_pktNum
        public byte[] _pktData;//数据区

        public byte chksum;
        public byte[] crc16;

        /// <summary>
        /// Builds a new array on every read: SOH, packet number, its complement, the data, then one
        /// checksum byte if the data is 128 bytes, else the crc16 bytes. A 128-byte packet gives
        /// 1+1+1+128+1 = 132 bytes; _pktData must be set, and crc16 too for other lengths.
        /// </summary>
        public byte[] Frame
        {
            get
            {
                return new byte[] { _soh }.Concat(new byte[] { _pktNum })
               .Concat(new byte[] { _pktNumCp }).Concat(_pktData).Concat(_pktData.Length == 128 ? new byte[] { chksum } : crc16).ToArray();
            }
        }
    }
    #endregion
}
