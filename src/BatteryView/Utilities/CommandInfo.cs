namespace BatteryView.Utilities
{
    /// <summary>
    /// 命令接收完成标志词条、命令内容、发送命令超时时间
    /// </summary>
    public class CommandInfo
    {
        private string _endFlag;
        private string _strCmd;
        private int _nTimeout;

        /// <summary>
        /// 命令对象构造函数
        /// </summary>
        /// <param name="endflag"></param>
        /// <param name="strcmd"></param>
        /// <param name="ntimeout"></param>
        public CommandInfo(string endflag, string strcmd, int ntimeout)
        {
            _endFlag = endflag;
            _strCmd = strcmd;
            _nTimeout = ntimeout;
        }
        /// <summary>
        /// 命令结束标志词条
        /// </summary>
        public string EndFlag
        {
            get { return _endFlag; }
        }
        /// <summary>
        /// 命令内容
        /// </summary>
        public string Cmd
        {
            get { return _strCmd; }
        }
        /// <summary>
        /// 超时时间
        /// </summary>
        public int Timeout
        {
            get { return _nTimeout; }
        }
    }
}
