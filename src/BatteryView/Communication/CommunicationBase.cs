/*
 * Defines the argument object raised when a sent command fails or times out, and a base class for
 * transports. CmdTimeoutEventArgs stamps the local time on construction and records the command,
 * any leftover received text, an exception and a send result. CommunicationBase holds the receive
 * buffer, the last command and the last send result. Its lifecycle methods are empty, so
 * subclasses override them and call back to the base. IsSendSuccessful reads only the stored
 * result, which stays Send_Success until a subclass changes it.
 */
using System;
using BatteryView.Exceptions;

namespace BatteryView.Communication
{
    public class CmdTimeoutEventArgs : EventArgs
    {
        public DateTime m_dtEvent;
        public string strCmd;
        public string strResidue;
        public System.Exception EventArgs;
        /// <summary>
        /// Defaults to Send_Success. Only the four-argument constructor overwrites it.
        /// </summary>
        public SendResult SendRlt = SendResult.Send_Success;
        
        public CmdTimeoutEventArgs(Exception eventArgs, string strCmd, string residue,SendResult sendRlt)
        {
            this.m_dtEvent = DateTime.Now;
            this.EventArgs = eventArgs;
            this.strCmd = strCmd;
            this.strResidue = residue;
            this.SendRlt = sendRlt;
        }
        public CmdTimeoutEventArgs(Exception eventArgs, string strCmd, string residue)
        {
            this.m_dtEvent = DateTime.Now;
            this.EventArgs = eventArgs;
            this.strCmd = strCmd;
            this.strResidue = residue;
          
        }
        /// <summary>
        /// Any exception that is not already a RalnovexException is wrapped, so subscribers always
        /// see the library type or null.
        /// </summary>
        public CmdTimeoutEventArgs(Exception e)
        {
            this.m_dtEvent = DateTime.Now;
            if (e == null)
                this.EventArgs = e;
            else
            {
                if (e is BatteryView.Exceptions.RalnovexException)
                {
                    this.EventArgs = e;
                    
                }
                else
                {
                    // The description is null, and the wrapped exception becomes the new
                    // exception's OriginalException.
                    this.EventArgs = new BatteryView.Exceptions.RalnovexException(e, null);
                }
            }
        }
    }
    
    public class CommunicationBase
    {
        public delegate void StringOutputHandle(string text);

        protected bool _receiveByteSeqFlag;
        protected byte[] _rxByteSeq;
        protected string _rxBuffer;

        protected string _strcommand;//用于保存当前发送命令的字符串

        protected SendResult _sendResult;

        public CommunicationBase()
        {
            _sendResult = SendResult.Send_Success;
        }

        public string RxBuffer
        { get { return _rxBuffer; } }
       

        /// <summary>
        /// 命令行发送执行结果是否存在错误
        /// </summary>
        /// <returns></returns>
        public bool IsSendSuccessful()
        {
            return _sendResult == SendResult.Send_Success;
        }
        

        /// <summary>
        /// Create, ConfigBaudrate, Open, Close and Dispose do nothing here, so all real work lives
        /// in the overrides.
        /// </summary>
        public virtual void Create(object obj)
        {}
        public virtual void ConfigBaudrate(int baudrate)
        {}
        
        public virtual void Open()
        {}
        public virtual void Close()
        {}
        public virtual void Dispose()
        {}
    }
}
