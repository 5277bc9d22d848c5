/*
 * Drives a line-oriented serial connection. Most Send variants write a command and then block on a
 * shared AutoResetEvent until the receive handler decides that the accumulated text is a complete
 * reply. The handler checks four completion rules in order: protocol framing, a caller-supplied
 * regex, an end-flag suffix, and then the per-pattern regexes held in a static dictionary. Callers
 * therefore set _pattern, _rgx or _endflag before they write. On completion the handler moves the
 * text into Response, clears the buffers and the one-shot rules, and signals the event. Create
 * must run first, because most members use the port it builds; timeouts and parse failures retry
 * recursively and end in a RalnovexSerailPortException or a plain Exception.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using BatteryView.Exceptions;
using BatteryView.Utilities;
namespace BatteryView.Communication
{
    public class SerialCommunication : CommunicationBase
    {
        /// <summary>
        /// Holds only the chunk from the most recent read. The running accumulation lives in the
        /// inherited _rxBuffer.
        /// </summary>
        string _buffer;
        string _strResponse;//收到字符串
        SerialPort _serialport;

        /// <summary>
        /// Receives each raw chunk read from the port. It is invoked without a null check, so it
        /// must be set before any data arrives.
        /// </summary>
        StringOutputHandle _stringoutputcallback;
        /// <summary>
        /// Receives the retry diagnostics written by SendEnterBeforeReTry. It is also called
        /// without a null check.
        /// </summary>
        StringOutputHandle _debugoutputcallback;

        ResponsePattern _pattern;//发送命令行后查询到特征字符串后才激发事件  
        /// <summary>
        /// Caller-supplied completion regex. When set, it takes precedence over _endflag and the
        /// pattern dictionary, but not over Protocol mode.
        /// </summary>
        Regex _rgx;
        /// <summary>
        /// When non-empty and no regex is set, a reply completes once the accumulated text ends
        /// with this string.
        /// </summary>
        string _endflag;//命令提示符

        /// <summary>
        /// Static, so every instance shares it. Each constructor clears and refills it, which drops
        /// any entries added earlier through AddSyncFlags.
        /// </summary>
        static Dictionary<ResponsePattern, Regex[]> _dictPatternRgx =
            new Dictionary<ResponsePattern, Regex[]>();
        /// <summary>
        /// Keep the caller's original retry budgets only for the final error messages, while the
        /// recursive sends count down their own parameter copies.
        /// </summary>
        int _tryCount = 0;
        int _resolveCount = 0;

        /// <summary>
        /// Static, so all instances share one completion signal. The receive handler sets it, and
        /// each send resets it before writing.
        /// </summary>
        protected static AutoResetEvent _evtWaitForCmdFinish = new AutoResetEvent(false);

        #region Properties

        public bool IsOpen
        { get { return _serialport.IsOpen; } }
       
        public StringOutputHandle Stringoutputcallback
        {
            set { _stringoutputcallback = value; }
        }

        public StringOutputHandle Debugoutputcallback
        {
            set { _debugoutputcallback = value; }
        }

        /// <summary>
        /// 命令行返回报文，接收命令行后存放获得的全部字符串（去除系统提示符）
        /// </summary>
        public string Response
        { get { return _strResponse; } }
         
        /// <summary>
        /// Text accumulated since the last completed reply. A reply that never matched stays here.
        /// </summary>
        public string Residue
        { get { return _rxBuffer; } }

        public SendResult CmdSendResult
        {
            get { return _sendResult; }
            set { this._sendResult = value; }
        }

        /// <summary>
        /// 设置命令发送后等候接收端口返回的字符串特征，当匹配成功后事件激发，停止等待。
        /// </summary>
        public ResponsePattern CmdResponsePattern
        { set { _pattern = value; } }

        public SerialPort SerialPort
        { get { return _serialport; } }

        public string Command
        { get { return _strcommand; } }

        public bool StartLog { get; set; }

        #endregion

        public SerialCommunication()
        {
            InitialPatternDict();
        }

        /// <summary>
        /// The base Dispose runs only when a port exists.
        /// </summary>
        public override void Dispose()
        {
            if (_serialport != null)
            {
                _serialport.Close();
                _serialport.Dispose();
                base.Dispose();
            }
        }

        public override void Close()
        {
            if (_serialport != null)
                _serialport.Close();
            base.Close();
        }

        /// <summary>
        /// The IsOpen check avoids opening twice. This throws if Create has not yet built the port.
        /// </summary>
        public override void Open()
        {
            if (!_serialport.IsOpen)
                _serialport.Open();
            base.Open();
        }

        /// <summary>
        /// Expects the port name as a string. Any previous port is closed and disposed first, which
        /// also ends its poll thread, because the poll loop exits once the field refers to another
        /// port.
        /// </summary>
        public override void Create(object obj)
        {
            try
            {
                // obj as string yields null for a non-string argument.
                string strPortname = obj as string;
                if (_serialport != null)
                {
                    _serialport.Close();
                    _serialport.Dispose();
                }
                _serialport = new System.IO.Ports.SerialPort(strPortname);
                Thread.Sleep(1000);
                // Buffer sizes are set while the new port is still closed, since SerialPort only
                // accepts changes to them before Open.
                _serialport.ReadBufferSize = 4194304;
                _serialport.WriteBufferSize = 4194304;
                // Mono implements neither the threshold nor the DataReceived event, so there a poll
                // hands what arrives to the same handler while this port is still the current one.
                if (Type.GetType("Mono.Runtime") == null)
                {
                    // A threshold of 1 makes DataReceived fire as soon as any byte is available.
                    _serialport.ReceivedBytesThreshold = 1;
                }
                else
                {
                    // Captures the current port, so the thread can tell when Create replaces it.
                    SerialPort port = _serialport;
                    new Thread(() => PollSerialPort(port)) { IsBackground = true }.Start();
                }

                _serialport.DataReceived += new SerialDataReceivedEventHandler(_serialport_DataReceived);
                _serialport.StopBits = StopBits.One;
                _serialport.DataBits = 8;
            }
            catch
            {
                throw;
            }
            base.Create(obj);
        }

        /// <summary>
        /// Loops only while the field still refers to this port. After a read it polls again at
        /// once; otherwise it sleeps 10 ms. The handler receives null event args, which it never
        /// reads.
        /// </summary>
        private void PollSerialPort(SerialPort port)
        {
            while (port == _serialport)
            {
                try
                {
                    if (port.IsOpen && port.BytesToRead > 0)
                    {
                        _serialport_DataReceived(port, null);
                        continue;
                    }
                }
                catch
                {
                    // A port closed under the poll skips this round.
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Closes the port if needed, applies the rate and always reopens it, so calling this on a
        /// closed port also opens it.
        /// </summary>
        public override void ConfigBaudrate(int baudrate)
        {
            try
            {
                if (_serialport.IsOpen)
                    _serialport.Close();
                _serialport.BaudRate = baudrate;
                _serialport.Open();
            }
            catch 
            {
                throw;
            }
            base.ConfigBaudrate(baudrate);
        }

        /// <summary>
        /// 重置本次命令发送状态结果
        /// </summary>
        public void ResetSendResult()
        {
            _sendResult = SendResult.Send_Success;
        }

        /// <summary>
        /// Runs on the port's event thread or on the poll thread, not on the sender's thread. Each
        /// chunk is appended to _rxBuffer, and the method returns early until the active completion
        /// rule is met, so partial text waits for the next chunk.
        /// </summary>
        private void _serialport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            _buffer = this._serialport.ReadExisting();

            // Echoes each raw chunk to the output callback before any matching takes place.
            _stringoutputcallback(this._buffer);

            _rxBuffer += this._buffer;

            //********Protocol 协议下的返回终止识别***************
            if (_pattern == ResponsePattern.Protocol)//只有收到完整报文才触发事件
            {
                // A frame is complete only when the accumulated text starts with byte 0x7E and
                // ends with a carriage return.
                if (_rxBuffer.StartsWith(Encoding.ASCII.GetString(new byte[] { 0x7E }))
                    && _rxBuffer.EndsWith(Encoding.ASCII.GetString(new byte[] { 13 })))
                {
                    // Re-encodes the frame as ASCII to echo it as space-separated hex. For
                    // example, received bytes 7E 31 0D are shown as "7E 31 0D ".
                    byte[] bytes = Encoding.ASCII.GetBytes(_rxBuffer);
                    string temp = "";
                    foreach (byte b in bytes)
                    {
                        temp += b.ToString("X2") + " ";
                    }
                    _stringoutputcallback("\r\n" + temp);
                }
                else
                {
                    return;
                }
            }
            //********Regular命令行返回端口识别***************
            else if (_rgx != null)
            {
                // The match runs against all text accumulated so far, not just the new chunk.
                if (!_rgx.Match(_rxBuffer).Success)
                    return;
            }
            else if (!string.IsNullOrEmpty(_endflag))//*********特殊命令行终止提示符等候
            {
                if (!_rxBuffer.EndsWith(_endflag))//收到特征结束字符段
                    return;
            }
            else//其它终止等候非协议命令行终止提示符。************
            {
                if (!isReceivedValid(_rxBuffer))//判断是否满足模式匹配
                    return;
            }
     
            // Clearing _rgx and _endflag makes them one-shot. The next reply falls back to the
            // pattern dictionary unless a new send sets them again.
            _rgx = null;
            _endflag = string.Empty;
            _buffer = string.Empty;
            // The complete accumulated text becomes Response, and the residue is emptied before
            // the waiting sender is released.
            _strResponse = _rxBuffer;
            _rxBuffer = string.Empty;

            // Set only after Response is written, so a sender woken from WaitOne reads the
            // finished reply.
            _evtWaitForCmdFinish.Set();

        }

        /// <summary>
        /// Maps each response pattern to a set of regexes, any one of which ends a reply.
        /// </summary>
        private void InitialPatternDict()
        {
            // Clears first because the dictionary is static, and Add would throw on keys left by
            // an earlier instance.
            _dictPatternRgx.Clear();

            _dictPatternRgx.Add(
                ResponsePattern.Connect, new Regex[] { new Regex("ralnovex") });

            _dictPatternRgx.Add(
                ResponsePattern.Disconnect, new Regex[] { new Regex("cmdquit") });

            // Either a debug prompt after "$$" or the plain "ralnovex>" prompt ends a regular
            // command.
            _dictPatternRgx.Add(
                ResponsePattern.Regular,
                new Regex[] { new Regex(@"\$\$[\r\n]+ralnovex_debug>"),
                              new Regex("ralnovex>")});

            // (?s) lets ".*" run across newlines, so the "ralnovex>" that follows the reset echo is
            // still matched.
            _dictPatternRgx.Add(
                ResponsePattern.Reset, new Regex[] { new Regex("trst(?s).*ralnovex>") });

            // These entries come from UpdateInfo. isReceivedValid tests UpdateProcess by substring
            // before it reaches the dictionary, so they are not consulted there.
            _dictPatternRgx.Add(
                   ResponsePattern.UpdateProcess,
                   new Regex[] { UpdateInfo.RgxUpdataAck, UpdateInfo.RgxUpdataNak });

            // History is the pattern SendEnterBeforeReTry waits on after a bare carriage return.
            // Either prompt or the paging prompt ends that wait.
            _dictPatternRgx.Add(
                   ResponsePattern.History,
                   new Regex[] { new Regex("ralnovex>"), 
                                 new Regex("ralnovex_debug>"),
                                 new Regex(@"Press \[Enter\] to be continued,other key to exit")});
        }

        /// <summary>
        /// 判断接收的内容是否满足当前返回模式
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private bool isReceivedValid(string buffer)
        {
            // None never completes a reply, so text that arrives with no pending rule just
            // accumulates as residue.
            if (_pattern == ResponsePattern.None)
            {
                return false;
            }
            else if (_pattern == ResponsePattern.UpdateProcess)
            {
                return (buffer.Contains(UpdateInfo.NAK) || buffer.Contains(UpdateInfo.ACK));
            }
            else
            {
                // One regex matching anywhere in the buffer is enough; for example, Regular
                // completes on either of its prompt forms. A pattern with no entry, such as Cmd,
                // UpdateStart or UpdateFinish, throws KeyNotFoundException here inside the receive
                // handler unless AddSyncFlags has registered it.
                return _dictPatternRgx[_pattern].Any(rgx => rgx.Match(buffer).Success);
            }
        }

        public delegate void CmdFinishHandle(string buffer);
        /// <summary>
        /// 发送命令行后会等设置命令行返回模式(需要提供命令结果分析代理的方式)
        /// </summary>
        /// <param name="strcmd">需要向端口发送的指令</param>
        /// <param name="responsePattern">返回模式</param>
        /// <param name="cmdfinishcallback">等待返回过程中，指令收到端口返回需要后续处理的回调函数</param>
        /// <param name="ntimeout">等待最长时间</param>
        /// <param name="nTimoutTryCount">如果无返回，尝试次数</param>
        /// <param name="nResolveTryCount">解析失败后尝试次数</param>
        public void Send(string strcmd, ResponsePattern responsePattern, CmdFinishHandle cmdfinishcallback, int ntimeout, int nTimoutTryCount, int nResolveTryCount)
        {
            // Stores the original budgets for the error messages before the recursive send counts
            // its own copies down.
            _tryCount = nTimoutTryCount;
            _resolveCount = nResolveTryCount;

            SerialSendCommand(strcmd, responsePattern, cmdfinishcallback, ntimeout, nTimoutTryCount, nResolveTryCount);
        }

        public void Send(string strcmd, ResponsePattern responsePattern, int ntimeout, int ntryCount)
        {
            _tryCount = ntryCount;

            SerialSendCommand(strcmd, responsePattern, ntimeout, ntryCount);
        }

        /// <summary>
        /// Each call resets the matching state, writes the line and waits ntimeout seconds. On
        /// timeout it sends a carriage return through SendEnterBeforeReTry and recurses with one
        /// try fewer, so ntryCount 2 allows up to three writes of the command.
        /// </summary>
        private void SerialSendCommand(string strcmd, ResponsePattern responsePattern, int ntimeout, int ntryCount)
        {
            _strcommand = strcmd;
            // _rxBuffer is not cleared, so leftover text from earlier reads is matched together
            // with the new reply.
            _strResponse = string.Empty;

            _endflag = string.Empty;
            _rgx = null;
            this._pattern = responsePattern;

            // Reset before writing, so a completion left over from an earlier reply cannot satisfy
            // this wait.
            _evtWaitForCmdFinish.Reset();

            try
            {
                // WriteLine appends the port's NewLine string to the command.
                _serialport.WriteLine(strcmd);
            }
            catch (Exception e)
            {
                this._sendResult = SendResult.Send_PortError;
                throw new RalnovexSerailPortException(
                    e, this._sendResult, false, this._pattern, strcmd, _strResponse, _rxBuffer, "port error");
            }

            // ntimeout is in seconds, while WaitOne takes milliseconds.
            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {

            }
            else
            {
                if (ntryCount > 0)
                {
                    SendEnterBeforeReTry(this._pattern, ntryCount, ntimeout);
                    SerialSendCommand(strcmd, responsePattern, ntimeout, ntryCount - 1);
                }
                else//等候超时抛错
                {
                    this._sendResult = SendResult.Send_WaitPatternTimeout;
                    throw new RalnovexSerailPortException(null, this._sendResult,
                         this._pattern != ResponsePattern.Connect,
                         this._pattern, strcmd, _strResponse, _rxBuffer, "after try ," + this._tryCount + " times, time out for command: " + strcmd);
                }
            }

            // Reached only on success, including success after a nested retry. Returning to None
            // stops later unsolicited text from completing.
            this._pattern = ResponsePattern.None;
        }

        /// <summary>
        /// 向端口发送命令行函数（函数返回阻塞）
        /// </summary>
        /// <param name="strcmd">命令行</param>
        /// <param name="responsePattern">端口返回类型（模式）</param>
        /// <param name="cmdfinishcallback">端口返回后的执行代码</param>
        /// <param name="ntimeout">完成命令行端口返回的超时时间</param>
        /// <param name="ntryCount">超时尝试次数</param>
        /// <param name="resolveCount">解析失败尝试次数</param>
        private void SerialSendCommand(
            string strcmd, ResponsePattern responsePattern,CmdFinishHandle cmdfinishcallback, int ntimeout, int ntryCount, int resolveCount)
        {
            // Two independent budgets apply: ntryCount counts timeouts and resolveCount counts
            // callback exceptions. Each recursive call decrements only the budget that was spent.
            _strcommand = strcmd;
            _strResponse = string.Empty;
            this._pattern = responsePattern;
            _endflag = string.Empty;
            _rgx = null;

            _evtWaitForCmdFinish.Reset();                     

            try
            {
                _serialport.WriteLine(strcmd);                
            }
            catch (Exception e)
            {
                this._sendResult = SendResult.Send_PortError;
                throw new RalnovexSerailPortException(
                    e, this._sendResult, false, this._pattern, strcmd, _strResponse, _rxBuffer, "port error");
            }

            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {
                if (cmdfinishcallback != null)
                {
                    try
                    {
                        cmdfinishcallback(_strResponse);//调用传入命令结果分析代理
                    }
                    catch (Exception ex)//解析报文发生错误
                    {
                        // A parse failure resends the whole command rather than re-parsing. For
                        // example, resolveCount 1 allows one resend before Send_ResolveError is
                        // thrown with willReconnect true.
                        if (resolveCount > 0)
                        {
                            SerialSendCommand(strcmd, responsePattern, cmdfinishcallback, ntimeout, ntryCount, resolveCount - 1);
                        }
                        else
                        {
                            this._sendResult = SendResult.Send_ResolveError;
                            throw new RalnovexSerailPortException(
                                ex, this._sendResult,
                                true,      //解析异常抛出后需要重新连接设备
                                this._pattern, strcmd, _strResponse, _rxBuffer, "fail to resolve the buffer:\r\nof the " + this._resolveCount + "trys");
                        }
                    }
                }
                else
                {
                    // A null callback is detected only after the reply arrives, so by then the
                    // command has already been sent once.
                    this._sendResult = SendResult.Send_NullDelegate;
                    throw new RalnovexSerailPortException(
                        null, this._sendResult, false, this._pattern, strcmd, _strResponse, _rxBuffer, "cmdfinishcallback is null");
                }
            }
            else
            {
                if (ntryCount > 0)
                {
                    SendEnterBeforeReTry(this._pattern, ntryCount, ntimeout);
                    SerialSendCommand(strcmd, responsePattern, cmdfinishcallback, ntimeout, ntryCount - 1, resolveCount);
                }
                else//等候超时抛错
                {
                    this._sendResult = SendResult.Send_WaitPatternTimeout;
                    throw new RalnovexSerailPortException(null, this._sendResult,
                         !string.IsNullOrEmpty(_rxBuffer), //如果没有发现任何信息，说明port不响应
                         this._pattern, strcmd, _strResponse, _rxBuffer, "after try ," + this._tryCount + "times, time out for command: " + strcmd);
                }
            }

            this._pattern = ResponsePattern.None;
        }
        /// <summary>
        /// Clears _rxBuffer first, so only text arriving after this write counts. _rgx and _pattern
        /// are left unchanged, so a leftover regex or Protocol mode still takes precedence over the
        /// end flag. _sendResult is set on timeout only when raisetimeout is true.
        /// </summary>
        public void Send(string endFlag,string strcmd, int ntimeout, bool raisetimeout)
        {
            _strcommand = strcmd;
            _rxBuffer = string.Empty;
            _buffer = string.Empty;
            _strResponse = string.Empty;

            _endflag = endFlag;

            _evtWaitForCmdFinish.Reset();

            try
            {
                this._serialport.WriteLine(strcmd);
            }
            catch
            {
                this._sendResult = SendResult.Send_PortError;
                throw;
            }

            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {

            }
            else
            {
                if (raisetimeout)
                {
                    this._sendResult = SendResult.Send_WaitPatternTimeout;
                    throw new Exception("");
                }
            }
        }

        /// <summary>
        /// Echoes the port settings and the command to the output callback, then sends the command
        /// followed by a single carriage-return byte instead of NewLine. _rxBuffer is not cleared,
        /// so earlier residue is included when the regex is tested on the next chunk. A timeout
        /// always sets Send_WaitPatternTimeout, even when no exception is raised.
        /// </summary>
        public void Send(Regex rgx, string strcmd, int ntimeout, bool raisetimeout)
        {
            _strcommand = strcmd;

            _rgx = rgx;
            _strResponse = string.Empty;

            _evtWaitForCmdFinish.Reset();

            try
            {

                _stringoutputcallback(this._serialport.PortName);
                _stringoutputcallback(this._serialport.BaudRate.ToString());
                _stringoutputcallback(this._serialport.IsOpen.ToString());
                _stringoutputcallback(this._serialport.Encoding.ToString());


                _stringoutputcallback(this._serialport.ReadBufferSize.ToString());
                _stringoutputcallback(this._serialport.WriteBufferSize.ToString());

                _stringoutputcallback(strcmd);

                this._serialport.Write(strcmd);

                byte[] enterByteArray = new byte[1];
                enterByteArray[0] = 0x0D;
                this._serialport.Write(enterByteArray, 0, 1);

            }
            catch
            {
                this._sendResult = SendResult.Send_PortError;
                throw;
            }

            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {

            }
            else
            {
                this._sendResult = SendResult.Send_WaitPatternTimeout;
                if (raisetimeout)
                {
                    throw new Exception("Receive timeout for command " + strcmd);
                }
            }
        }

        /// <summary>
        /// 发送特殊命令行并等候返回
        /// </summary>
        /// <param name="rgx">命令行后需要命令字符串的界限匹配模式</param>
        /// <param name="endflag">命令结束符标志</param>
        /// <param name="strcmd">命令行</param>
        /// <param name="ntimeout">超时时间</param>
        /// <param name="nTrytime">超时后重发次数</param>
        /// <param name="raisetimeout">指示如果返回超时后是否需要抛错</param>
        /// <param name="withEnter">发送命令行最后是否带回车</param>
        public void Send(Regex rgx, string endflag, string strcmd, int ntimeout, int nTrytime, bool raisetimeout, bool withEnter)
        {
            // _pattern is forced to Regular. A non-null regex decides completion; with a null
            // regex, matching falls back to the end flag and then to the Regular prompts.
            _rgx = rgx;
            _strcommand = strcmd;

            _endflag = endflag;

            _strcommand = strcmd;
            _rxBuffer = string.Empty;
            _strResponse = string.Empty;

            _pattern = ResponsePattern.Regular;

            _evtWaitForCmdFinish.Reset();

            try
            {
                
                // withEnter sends a lone carriage-return byte. Otherwise WriteLine appends the
                // port's NewLine.
                if (withEnter)
                {
                    this._serialport.Write(strcmd);
                    byte[] enterByteArray = new byte[1];
                    enterByteArray[0] = 0x0D;
                    this._serialport.Write(enterByteArray, 0, 1);
                }
                else
                    this._serialport.WriteLine(strcmd);
            }
            catch
            {
                this._sendResult = SendResult.Send_PortError;
                throw;
            }

            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {

            }
            else
            {
                this._sendResult = SendResult.Send_WaitPatternTimeout;
                // Residue ending in "@" suppresses any resend, and then only raisetimeout matters.
                if (!_rxBuffer.EndsWith("@"))
                {
                    if (nTrytime > 0)
                    {
                        // Recursive resend with one try fewer. For example, nTrytime 2 lets the
                        // command be written three times in total.
                        nTrytime--;
                        _stringoutputcallback("\r\n尝试重新发送命令行：" + _strcommand + "\r\n尝试发送剩余次数：" + nTrytime + "\r\n");
                        this.Send(rgx, endflag, strcmd, ntimeout, nTrytime, raisetimeout, withEnter);
                    }
                    else if (raisetimeout)
                    {
                        throw new Exception("Receive timeout for command " + strcmd);
                    }
                }
                else
                {
                    if (raisetimeout)
                    {
                        throw new Exception("Receive timeout for command " + strcmd);
                    }
                }
            }
        }
        
        /// <summary>
        /// 向serial port发送命令行并等候返回
        /// </summary>
        /// <param name="strcmd">命令行</param>
        /// <param name="ntimeout">从命令返回的最大等待时间</param>
        public void Send(string strcmd, int ntimeout)
        {
            // Waits for a Regular prompt but ignores the wait's outcome. A timeout returns
            // normally, with an empty Response and an unchanged _sendResult. A leftover _rgx or
            // _endflag still takes precedence over the Regular pattern.
            _strResponse = string.Empty;
            _rxBuffer = string.Empty;
            _buffer = string.Empty;
            _strcommand = strcmd;

            _evtWaitForCmdFinish.Reset();

            _pattern = ResponsePattern.Regular;

            try
            {
                this._serialport.WriteLine(strcmd);

                if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
                {

                }
            }
            catch 
            {
                _sendResult = SendResult.Send_PortError;
                throw;
            }

        }
        public void Send(string strcmd, ResponsePattern pattern, int ntimeout)
        {
            // Works like the previous overload but with a pattern chosen by the caller. The catch
            // covers only write and wait exceptions, so a timeout passes silently.
            _strResponse = string.Empty;
            _rxBuffer = string.Empty;
            _buffer = string.Empty;
            _strcommand = strcmd;

            _evtWaitForCmdFinish.Reset();

            _pattern = pattern;

            try
            {
                this._serialport.WriteLine(strcmd);

                if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
                {

                }
            }
            catch
            {
                _sendResult = SendResult.Send_PortError;
                throw;
            }

        }

        /// <summary>
        /// when send command and receive the response error, send enter before send the command.
        /// </summary>
        private void SendEnterBeforeReTry(ResponsePattern pattern, int nTryCount, int ntimeout)
        {
            // Sends a bare carriage return and waits on History so that any prompt ends the wait.
            // On success it clears the buffers and restores the caller's pattern. On timeout it
            // pauses one second and recurses with one try fewer, throwing once nTryCount reaches
            // zero. Resetting before the write keeps an earlier completion from ending this wait.
            _evtWaitForCmdFinish.Reset();

            _debugoutputcallback("information before send 'Enter' When retry to send the command:");
            _debugoutputcallback("****************************************");
            _debugoutputcallback("Retry Count:" + nTryCount.ToString());
            _debugoutputcallback("Command:" + this._strcommand);
            _debugoutputcallback("Pattern:" + pattern.ToString());
            _debugoutputcallback("serial port _buffer:" + this._buffer);
            _debugoutputcallback("residue _rxBuffer:" + this._rxBuffer);
            _debugoutputcallback("****************************************");

            _strResponse = string.Empty;
            _buffer = string.Empty;
            _rxBuffer = string.Empty;

            _pattern = ResponsePattern.History;

            //****send Enter ,and then wait for response
            _serialport.Write("\r");
            // This sleep comes before the wait, so each attempt can take up to ntimeout seconds
            // plus one.
            Thread.Sleep(1000);
            //****waiting---

            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {
                _debugoutputcallback("information after send 'Enter' and '_evtWaitForCmdFinish' is set When retry to send the command:");
                _debugoutputcallback("****************************************");
                _debugoutputcallback("Pattern:" + _pattern.ToString());
                _debugoutputcallback("serial port _buffer:" + this._buffer);
                _debugoutputcallback("residue _rxBuffer:" + this._rxBuffer);
                _debugoutputcallback("_strResponse:" + this._strResponse);
                _strResponse = string.Empty;
                _buffer = string.Empty;
                _rxBuffer = string.Empty;
                _debugoutputcallback("Clear the _buffer,_strResponse");
                _debugoutputcallback("****************************************");
                // Restores the caller's pattern, so the resent command is matched by its own rule.
                _pattern = pattern;
            }
            else
            {
                _debugoutputcallback("information after send 'Enter' and '_evtWaitForCmdFinish' is not set When retry to send the command:");
                _debugoutputcallback("****************************************");
                _debugoutputcallback("Pattern:" + _pattern.ToString());
                _debugoutputcallback("serial port _buffer:" + this._buffer);
                _debugoutputcallback("residue _rxBuffer:" + this._rxBuffer);
                _debugoutputcallback("_strResponse:" + this._strResponse);
                // _rxBuffer survives on this path so that the exception thrown at zero tries can
                // report it. The recursive call clears it at its start.
                _strResponse = string.Empty;
                _buffer = string.Empty;
                _debugoutputcallback("Clear the _buffer,_strResponse");
                _debugoutputcallback("Retry Count:" + nTryCount.ToString());
                _debugoutputcallback("****************************************");

                // willReconnect is false only when nothing at all was received and the original
                // pattern was Connect.
                if (nTryCount == 0)
                    throw new RalnovexSerailPortException(null, SendResult.Send_WaitPatternTimeout,
                         !string.IsNullOrEmpty(_rxBuffer) || pattern != ResponsePattern.Connect,//如果没有发现任何信息，说明port不响应
                         _pattern, "Enter", this._strResponse, this._rxBuffer,
                        "after "+this._tryCount+" trys, time out for send command: ' Enter',before re-send command:" + _strcommand);

                Thread.Sleep(1000);
                SendEnterBeforeReTry(pattern, nTryCount - 1, ntimeout);
            }
        }

        /// <summary>
        /// 发送字节数组
        /// </summary>
        /// <param name="byteCmd"></param>
        public void Send(byte[] byteCmd)
        {
            // Writes the bytes without resetting or waiting on the event, and sets _pattern to
            // None, so any reply only accumulates as residue. _strcommand becomes a hex listing
            // for error reports; for example, bytes 01 AB give "01 AB ".
            _strcommand = string.Empty;
            _pattern = ResponsePattern.None;
            foreach (byte b in byteCmd)
            {
                this._strcommand = this._strcommand + b.ToString("X2") + " ";
            }
            _strResponse = string.Empty;
            try
            {
                this._serialport.Write(byteCmd, 0, byteCmd.Length);
            }
            catch(Exception e)
            {
                _sendResult = SendResult.Send_PortError;
                throw new RalnovexSerailPortException(
                    e,this._sendResult, false, this._pattern, _strcommand, _strResponse, _rxBuffer, "port error");
            }
        }

        /// <summary>
        /// 发送字节数组
        /// </summary>
        /// <param name="byteCmd"></param>
        public void Send(byte[] byteCmd, int nTimeout, bool raiseTimeout, int nTryTime)
        {
            // Sets Protocol mode, which completes only on received text framed by 0x7E and a
            // carriage return. Write failures propagate as the raw port exception, and _sendResult
            // is not set to Send_PortError.
            _pattern = ResponsePattern.Protocol;
            _strcommand = string.Empty;
            _evtWaitForCmdFinish.Reset();
            foreach (byte b in byteCmd)
            {
                this._strcommand = this._strcommand + b.ToString("X2") + " ";
                // Writes the frame one byte at a time while building the hex listing used in
                // messages.
                this._serialport.Write(new byte[] { b }, 0, 1);
            }

            Thread.Sleep(1);
            byte[] enterByteArray = new byte[1];
            enterByteArray[0] = 0x0D;
            this._serialport.Write(enterByteArray, 0, 1);

            // _rxBuffer is not cleared, so the start-byte check applies to whatever residue
            // precedes the reply.
            _strResponse = string.Empty;

            if (_evtWaitForCmdFinish.WaitOne(nTimeout * 1000))
            {
                
            }
            else
            {
                this._sendResult = SendResult.Send_WaitPatternTimeout;
                if (nTryTime > 0)
                {
                    nTryTime--;
                    _stringoutputcallback("\r\n尝试重新发送命令行：" + _strcommand + "\r\n尝试发送剩余次数：" + nTryTime + "\r\n");
                    
                    this.Send(byteCmd, nTimeout, raiseTimeout, nTryTime);
                }
                else if (raiseTimeout)
                    throw new Exception("Receive timeout for command " + _strcommand);
            }
        }

        /// <summary>
        /// 发送字节数组
        /// </summary>
        /// <param name="byteCmd"></param>
        public void Send(byte[] byteCmd, ResponsePattern responsePattern, int ntimeout)
        {
            // Clears all matching state and the residue before writing, so only the chosen pattern
            // and text after the write decide completion. A timeout always throws, with
            // willReconnect false.
            _strcommand = string.Empty;
            foreach (byte b in byteCmd)
            {
                this._strcommand = this._strcommand + b.ToString("X2") + " ";
            }

            _rgx = null;
            _endflag = string.Empty;
            _pattern = responsePattern;

            _strResponse = string.Empty;
            _rxBuffer = string.Empty;

            _evtWaitForCmdFinish.Reset();
            
            try
            {
                this._serialport.Write(byteCmd, 0, byteCmd.Length);
            }
            catch (Exception e)
            {
                _sendResult = SendResult.Send_PortError;
                throw new RalnovexSerailPortException(
                    e, this._sendResult, false, this._pattern, _strcommand, _strResponse, _rxBuffer, "port error");
            }

            if (!_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {
                _sendResult = SendResult.Send_WaitPatternTimeout;
                throw new RalnovexSerailPortException(
                     null, this._sendResult, false,this._pattern, _strcommand, _strResponse, _rxBuffer, "send timeout");
            }

            _pattern = ResponsePattern.None;
        }

       /// <summary>
        /// 发送字符串
       /// </summary>
       /// <param name="strcmd"></param>
        public void Send(string strcmd)
        {
            // Writes the command with a trailing carriage return and returns at once without
            // waiting. Later text only accumulates until a wait sets a rule. A null _endflag
            // behaves like an empty one, because the handler tests it with IsNullOrEmpty.
            _strcommand = strcmd;
            _rgx = null;
            _endflag = null;
            _pattern = ResponsePattern.None;
            _strResponse = string.Empty;

            try
            {
                _serialport.Write(strcmd + "\r");
                _stringoutputcallback(strcmd);
                
            }
            catch
            {
                _sendResult = SendResult.Send_PortError;
                throw;
            }
            _pattern = ResponsePattern.None;
        }

        /// <summary>
        /// Waits for the next completion under whatever rule is already set, without sending
        /// anything. Because the event is reset first, a reply that completed before this call is
        /// not seen.
        /// </summary>
        public void WaitRecEvent(int ntimeout, bool raisetimeout)
        {
            _evtWaitForCmdFinish.Reset();
            if (_evtWaitForCmdFinish.WaitOne(ntimeout * 1000))
            {
            }
            else
            {
                if (raisetimeout)
                {
                    this._sendResult = SendResult.Send_WaitPatternTimeout;
                    throw new Exception("Receive timeout!");
                }
            }
        }

        public void ClearResidue()
        {
            _rxBuffer = string.Empty;
        }
        /// <summary>
        /// Discards all received text and any pending completion, but leaves _pattern, _rgx and
        /// _endflag as they are.
        /// </summary>
        public void ResetSerialPortEvent()
        {
            _buffer = string.Empty;
            _rxBuffer = string.Empty;
            _strResponse = string.Empty;
            _evtWaitForCmdFinish.Reset();
        }
        /// <summary>
        /// 等候指定事件              
        /// </summary>
        /// <param name="userWaitPattern">需要匹配的对象</param>
        /// <param name="nTimeout"></param>
        public bool WaitSerialPortEvent(Regex userWaitPattern, int nTimeout)
        {
            // The regex is honoured only while _pattern is not Protocol.
            _endflag = string.Empty;
            _rxBuffer = string.Empty;
            _buffer = string.Empty;
            _evtWaitForCmdFinish.Reset();
            _rgx = userWaitPattern;
            // Unlike the other waits, nTimeout here is passed straight to WaitOne, so it is in
            // milliseconds.
            if (_evtWaitForCmdFinish.WaitOne(nTimeout))
                return true;
            else
                return false;
        }
        /// <summary>
        /// 判断一个字符串（包含"字符1 字符2 字符3"）是否是某个字符串的子串
        /// </summary>
        /// <param name="str">目标字符串</param>
        /// <returns></returns>
        public bool CheckSerialPortString(string str)
        {
            // Checks only the residue, so text already moved into Response by a completed reply is
            // not searched. An empty residue returns false.
            if (!string.IsNullOrEmpty(_rxBuffer))
               return _rxBuffer.Contains(str);

            return false;
        }
        
        /// <summary>
        /// 增加一个同步语句，该语句就是发送命令行后，命令行输出需要满足的格式或特征
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="flagRgxs"></param>
        public static void AddSyncFlags(
            ResponsePattern pattern, Regex[] flagRgxs)
        {
            // Replaces any existing entry. Because the dictionary is static, the change applies to
            // every instance until a constructor rebuilds the dictionary.
            if (_dictPatternRgx.ContainsKey(pattern))
            {
                _dictPatternRgx.Remove(pattern);
            }

            _dictPatternRgx.Add(pattern, flagRgxs);
        }

        /// <summary>
        /// 命令返回类型
        /// </summary>
        public enum ResponsePattern
        {
            /// <summary>
            /// None never completes a reply. Protocol is judged by framing rather than through the
            /// dictionary.
            /// </summary>
            None,
            Regular,
            Reset,
            History,
            Cmd,
            Disconnect,
            Connect,
            UpdateStart,
            UpdateProcess,
            UpdateFinish,
            Protocol
        }

    }
}
