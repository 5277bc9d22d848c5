using System;
using System.Collections.Generic;

namespace BatteryView.Utilities
{
    /// <summary>
    /// Configured fields of the history data and the flags of its title line.
    /// </summary>
    public static class HistoryGetInfo
    {
        private static string[] _strHisRegStartFlag = new string[0];

        public static List<DataFieldInfo> ListConfigHisDataFieldInfo = new List<DataFieldInfo>();
        public static List<DataFieldInfo> ListHisDataItemInfo = new List<DataFieldInfo>();

        public static string[] HisRegStartFlag
        {
            get { return _strHisRegStartFlag; }
        }

        /// <summary>
        /// Reads TitleRowFlag as PwrCellInfo.ConfigPwrTitleRowFlag does: entries split on ASCII
        /// and full-width commas, and an empty list keeps the previous flags.
        /// </summary>
        public static void ConfigHisDataTitleRowFlag(Dictionary<string, string> attrDict)
        {
            string val = string.Empty;
            if (XmlUtilities.XmlUtilities.CheckAttriVal(attrDict, "TitleRowFlag", out val, true))
            {
                var strArr = val.Split(new[] {',', '，'}, StringSplitOptions.RemoveEmptyEntries);
                if (strArr.Length != 0)
                {
                    _strHisRegStartFlag = strArr;
                }
            }
        }
    }
}
