using System.Collections.Generic;

namespace BatteryView.Utilities
{
    /// <summary>
    /// One command type of a data config file: its element name, its own attributes and a data
    /// field for each of its Item children.
    /// </summary>
    public class CommandDataFieldListInfo
    {
        public string CommandType { get; private set; }
        public Dictionary<string, string> CommandInfo { get; private set; }
        public List<DataFieldInfo> ListDataFieldInfo { get; private set; }

        public CommandDataFieldListInfo(string commandType, Dictionary<string, string> commandInfo, List<Dictionary<string, string>> itemInfoList)
        {
            CommandType = commandType;
            CommandInfo = commandInfo;
            ListDataFieldInfo = new List<DataFieldInfo>();
            foreach (Dictionary<string, string> itemInfo in itemInfoList)
            {
                ListDataFieldInfo.Add(new DataFieldInfo(itemInfo));
            }
        }
    }
}
