/*
 * Represents one unit linked back to its owning BatManageSystem and parses device information text
 * into the shared data-field descriptors.
 */
using System;
using System.Text.RegularExpressions;
using EquipmentTest.Utilities;
using BatteryView.Utilities;

namespace Ralnovex.Battery
{
    public class BatManageUnit : IBms
    {
        private BatManageSystem _bms;

        public bool IsLogin { get; set; }
        public bool IsShifted { get; set; }

        public BatManageSystem BMS
        {
            get { return _bms; }
            set { _bms = value; }
        }

        public static string DevName { get; set; }

        private int _scanIndex = 0;

        public BatManageUnit()
        {
        }
        /// <summary>
        /// Fields are matched in list order, each regex searching from where the previous match
        /// ended, so fields must appear in the text in that order. A field that fails to match
        /// keeps its old Value and leaves the position unchanged; for example, a 4-character match
        /// at index 0 starts the next search at 4.
        /// </summary>
        public void RegoutDeviceInfo(string strInfo)
        {
            int nIndex = 0;
            for (int i = 0; i < PwrCellInfo.ListDevInfoDataFieldInfo.Count; i++)
            {
                DataFieldInfo dfi = PwrCellInfo.ListDevInfoDataFieldInfo[i];
                Regex r = new Regex(dfi.RegexStr);
                Match m = r.Match(strInfo, nIndex);
                if (m.Success)
                {
                    nIndex = m.Index + m.Length;
                    dfi.Value = m.Value;
                }
            }
        }

        public void DoNothing()
        {
        }
        #region 扫描有关

        public int ScanIndex
        {
            get { return _scanIndex; }
        }
        #endregion
    }
}
