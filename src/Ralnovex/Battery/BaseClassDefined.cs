/*
 * Delegate types through which battery code hands out commands, as a string or as a byte slice
 * given by offset and count, and receives response text to inspect or turn into results, plus the
 * SendResult outcome codes.
 */
using System.Windows.Forms;

using BatteryView;

namespace Ralnovex.Battery
{
    public delegate void delegateByteCmdSend(byte[] bytes, int offset, int count);

    public delegate void delegateCmdSend(string str);

    public delegate void delegateCheckUpdataPattern(string strinfo);

    public delegate IBms delegateCmdFinish(string strInfo);

    public delegate object RgxInfo(string strinfo);

    public delegate void delegateResponseOutput(RalnovexMessage msg,string response);

}

namespace BatteryView.Communication
{
    public enum SendResult
    {
        Send_Success = 0,
        Send_WaitPatternTimeout = 1,
        Send_NullDelegate = 2,
        Send_ResolveError = 3,
        Send_PortError = 4
    }
}
