/*
 * Defines the exception hierarchy used by the communication layer. A base type records a
 * description, a creation time, whether the caller should reconnect, and an inner cause;
 * UI-specific and port-specific subclasses derive from it. The description goes only to
 * Description and is never passed to System.Exception's constructor, so Message keeps its
 * framework default. The port subclass also captures the command, send result, response pattern,
 * response and leftover text at the moment of failure.
 */
using System;
using BatteryView.Communication;

namespace BatteryView.Exceptions
{
    /// <summary>
    /// Original exception
    /// </summary>
    public class RalnovexException : System.Exception
    {
        protected string _strDescription;
        protected DateTime _dateTime = DateTime.Now;
        /// <summary>
        /// The base type leaves this false; only the subclasses change it.
        /// </summary>
        protected bool _willReconnect = false;
        /// <summary>
        /// This placeholder remains as OriginalException whenever the constructor receives a null
        /// cause.
        /// </summary>
        protected System.Exception _originalException
            = new System.Exception("this is the first place where exception raises");
        
        public RalnovexException(System.Exception e, string description)
        {
            this._dateTime = DateTime.Now;

            if (e != null)
                this._originalException = e;

            this._strDescription = description;
        }

        public string Description
        {
            get { return _strDescription; }
        }
        public System.Exception OriginalException
        {
            get { return _originalException; }
        }
        public bool WillReconnect
        {
            get { return _willReconnect; }
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
        }
    }

    /// <summary>
    /// UI exception
    /// </summary>
    public class RalnovexFrontException : RalnovexException
    {
        public RalnovexFrontException(System.Exception e, string description)
            : base(e, description)
        {
            this._willReconnect = false;
        }
    }

    /// <summary>
    /// serial port , usb exception
    /// </summary>
    public class RalnovexSerailPortException : RalnovexException
    {
        /// <summary>
        /// The command, result, pattern, response and residual keep these defaults when the short
        /// constructor is used.
        /// </summary>
        private string _strcmd = string.Empty;
        private SendResult _sendResult = SendResult.Send_Success;
        private SerialCommunication.ResponsePattern _pattern = SerialCommunication.ResponsePattern.None;
        private string _response = string.Empty;
        private string _residual = string.Empty;

        public RalnovexSerailPortException(
            System.Exception e, SendResult result, bool willReconnect,
            SerialCommunication.ResponsePattern pattern, string strCmd, string response, string residual,
            string description)
            : base(e, description)
        {
            this._sendResult = result;
            this._willReconnect = willReconnect;
            this._strcmd = strCmd;
            this._pattern = pattern;
            this._response = response;
            this._residual = residual;
        }

        public RalnovexSerailPortException(
            System.Exception e,  bool willReconnect,string description)
            : base(e, description)
        {            
            this._willReconnect = willReconnect;
        }

        /// <summary>
        /// command sent to ralnovex will raise the timeout error but maybe it is right. 
        /// </summary>
        public bool WillRaiseTimeout { get; set; }

        public string Response
        { get { return _response; } }

        public string Residual
        { get { return _residual; } }

        public SerialCommunication.ResponsePattern Pattern
        { get { return _pattern; } }
    }


}
