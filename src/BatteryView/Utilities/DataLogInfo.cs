/*
 * Keeps log output settings in static state: the target directory, a base file path, the logging
 * interval, the buffer size and rows per file. It also holds flags that record when settings
 * change. The Interval, WillSaveCellData and OriginalLogPath setters raise their flag only when
 * the value differs. The flags stay raised until a caller clears them through their public
 * setters. InitializeDirectory creates the directory and builds the base path, so it has to run
 * before the path getters are used.
 */
using System;
using System.IO;

namespace BatteryView.Utilities
{
    public static class DataLogInfo
    {
        public const string xlsxExtendFlag = ".xlsx";
        public const int MaxRowxlsx = 1048575;

        private static string _defaultDir;

        /// <summary>
        /// log files will be output with this default name
        /// </summary>
        private static string DefaultFileName;

        private static int _interval;

        /// <summary>
        /// 输出log的时间间隔
        /// </summary>
        public static int Interval
        {
            get { return _interval; }
            set
            {
                // Assigning the current value leaves the flag as it is, so repeated writes of the
                // same interval do not signal a change.
                if (value != _interval)
                {
                    _isIntervalChanged = true;
                }
                _interval = value;
            }
        }

        public static int Buffer { get; set; }

        public static int CountPerFile { get; set; }

        private static string _originalLogPath;
        private static bool _isIntervalChanged;
        /// <summary>
        /// default no path specified,else there has been a path output by user
        /// </summary>
        private static bool _isLogPathChanged;

        /// <summary>
        /// user customized cell data output flag will be used when output log file
        /// </summary>
        private static bool _willSaveCellData;

        /// <summary>
        /// user customized cell data output flag ,true if user applied the configuration
        /// </summary>
        private static bool _isSaveContentChanged;

        static DataLogInfo()
        {
            _defaultDir = "C:\\Log";
            DefaultFileName = "scanlog";
            _interval = 2000;
            Buffer = 3000;
            CountPerFile = 3000; //共3000行包含标题行
            _interval = 2000;
            NewDayCreateFile = true;
            _isLogPathChanged = false;
            _willSaveCellData = false;
            _isSaveContentChanged = false;
        }

        public static bool WillSaveCellData
        {
            get { return _willSaveCellData; }
            set
            {
                if (_willSaveCellData != value)
                {
                    _isSaveContentChanged = true;
                }
                _willSaveCellData = value;
            }
        }

        public static bool NewDayCreateFile { get; set; }

        public static bool IsIntervalChanged
        {
            get { return _isIntervalChanged; }
            set { _isIntervalChanged = value; }
        }

        public static bool IsSaveContentChanged
        {
            get { return _isSaveContentChanged; }
            set { _isSaveContentChanged = value; }
        }

        public static bool IsLogPathChanged
        {
            get { return _isLogPathChanged; }
            set { _isLogPathChanged = value; }
        }

        public static string LogPath
        {
            get
            {
                // The stored base never ends in .xlsx here, so a timestamp in _MMddHHmmss form
                // goes between base and extension; two calls within one second give the same name.
                return _originalLogPath + DateTime.Now.ToString("_MMddHHmmss") + xlsxExtendFlag;
            }
        }

        public static string OriginalLogPath
        {
            // Needs _originalLogPath set first, by InitializeDirectory or by the setter, since
            // EndsWith is called on it.
            get { return _originalLogPath.EndsWith(xlsxExtendFlag) ? _originalLogPath : _originalLogPath + xlsxExtendFlag; }
            set
            {
                if (_originalLogPath != value) _isLogPathChanged = true;
                // The extension is cut off before storing: "report.xlsx" is kept as "report", and
                // the getters add it back.
                if (value.EndsWith(xlsxExtendFlag))
                {
                    var count = value.Length - xlsxExtendFlag.Length;
                    _originalLogPath = value.Substring(0, count);
                }
                else
                {
                    _originalLogPath = value;
                }
            }
        }

        public static string DefaultDir
        {
            get { return _defaultDir; }
            set { _defaultDir = value; }
        }

        public static void InitializeDirectory()
        {
            if (!Directory.Exists(_defaultDir))
            {
                try
                {
                    //在C盘直接新建目录可能导致权限不够 
                    Directory.CreateDirectory(_defaultDir);
                }
                catch 
                {
                    // On failure DefaultDir is emptied and the exception is rethrown, so
                    // _originalLogPath is not rebuilt from a directory that could not be made.
                    _defaultDir = string.Empty;
                    throw;       
                }
            }
            // The base path carries no extension; both path getters append .xlsx.
            _originalLogPath = _defaultDir + "\\" + DefaultFileName;
        }
    }
}
