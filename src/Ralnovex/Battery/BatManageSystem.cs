/*
 * Coordinates a battery management system made of per-slot units. Setting MaxUnit sizes the unit
 * array and the shared PwrCellInfo arrays, then creates one BatManageUnit per slot, links each
 * back to this object, and makes slot 0 the unit being scanned. Login flags sit in a fixed
 * 16-entry array that does not depend on MaxUnit. Callers read and write connection, scan and
 * device-selection state directly, and subscribers receive battery events through
 * OnRaiseBatteryEvent.
 */
using System;
using EquipmentTest.Utilities;
using BatteryView.Utilities;

namespace Ralnovex.Battery
{
    public class BatManageSystem : IBms
    {
        #region Variables Definitions
        /// <summary>
        /// Fixes the length of the login-flag array at construction, so IsLogin has 16 entries
        /// whether MaxUnit is smaller or larger.
        /// </summary>
        private const int MaxPossiableAddr = 16;

        public TestItem TestItem { get; set; }
        private bool[] _isLogin;
        private int _nMaxUnit;
        public bool ScanEnable { get; set; }
        private bool _bGroupSet = false;
        private bool _bParallel = false;
        private int _nDeviceIndex = 0;
        private string _strCmdValue;
        public bool[] IsLogin { get { return _isLogin; } }
        public bool Rs485SetPass { get; set; }
        public string Rs485Rate { get; set; }

        private int _currSettingDeviceIndex = 0;

        private object[] arrPwrsIndex;
        private object[] arrPrePwrsIndex;

        public event EventHandler<BatteryEventArgs> RaiseBatteryEvent;

        protected virtual void OnRaiseBatteryEvent(BatteryEventArgs e)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<BatteryEventArgs> handler = RaiseBatteryEvent;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public string strCommand;
        public int CommRate;
        public ConnectState ConnectState = ConnectState.ConsoleDisconnected;
        public bool CancelReconnect = false;

        private BatManageUnit _currScanningBmu = new BatManageUnit();

        public int NewOnLineDeviceIndex { get; set; }
        /// <summary>
        /// Clears both index arrays by reallocating them at the current MaxUnit length; before
        /// MaxUnit is set that length is zero.
        /// </summary>
        public void ResetPwrIndex()
	    {
		    arrPwrsIndex=new object[_nMaxUnit];
            arrPrePwrsIndex = new object[_nMaxUnit];
	    }
        #endregion

        #region 构造及属性

        public BatManageSystem()
        {
            _isLogin = new bool[MaxPossiableAddr];
            // This placeholder unit can reach the system before MaxUnit replaces it with the first
            // array entry.
            _currScanningBmu.BMS = this;
        }

        public int MaxUnit
        {
            get { return _nMaxUnit; }
            // Each assignment discards the previous units and all tracked arrays, including the
            // shared PwrCellInfo arrays, and rebuilds them at the new length. The value must be at
            // least 1 because slot 0 is read at the end; for example, MaxUnit = 4 gives units 0 to
            // 3, with unit 0 scanning.
            set
            {
                _nMaxUnit = value;
                arrPwrsIndex = new object[_nMaxUnit];
                arrPrePwrsIndex = new object[_nMaxUnit];
                #region new for manauals
                _bmus = new BatManageUnit[_nMaxUnit];
                PwrCellInfo.ArrPwrsScannedData = new object[_nMaxUnit];
                PwrCellInfo.ArrPwrsDisplayData = new object[_nMaxUnit];
                PwrCellInfo.ArrPwrsConfigedData = new object[_nMaxUnit];
                PwrCellInfo.PwrsVolt = new double[_nMaxUnit];
                PwrCellInfo.PwrsCurr = new double[_nMaxUnit];
                for (int i = 0; i < _nMaxUnit; i++)
                {
                    _bmus[i] = new BatManageUnit();
                    _bmus[i].BMS = this;
                }

                _currScanningBmu = _bmus[0];
                #endregion
            }
        }

        public BatManageUnit CurrScaningBmu
        {
            get { return _currScanningBmu; }
            set { _currScanningBmu = value; }
        }

        public int LastDwellDevice { get; set; }

        private BatManageUnit[] _bmus;

        public BatManageUnit[] Bmus
        {
            get { return _bmus; }
        }
        public string SerialPortName { get; set; }

        /// <summary>
        /// ScanIndex has no setter, so this method is the only member that changes the scan counter
        /// after construction.
        /// </summary>
        public void ReSetScanIndex()
        {
            _scanIndex = 0;
        }

        private int _scanIndex = 0;
        public int ScanIndex
        {
            get { return _scanIndex; }
        }
        #endregion

        #region 属性及方法

        public int DeviceIndex
        {
            get
            {
                return _nDeviceIndex;
            }
            set
            {
                _nDeviceIndex = value;
            }
        }

        public bool Parallel
        {
            get { return _bParallel; }
            set
            {
                _bParallel = value;
                for (int i = 0; i < _nMaxUnit; i++)
                {
                }
            }
        }

        public bool RealParallel { get; set; }

        public int CurrSettingDeviceIndex
        {
            get { return _currSettingDeviceIndex; }
            set { _currSettingDeviceIndex = value; }
        }

        public void DoNothing()
        {
        }
       #endregion
    }
}
