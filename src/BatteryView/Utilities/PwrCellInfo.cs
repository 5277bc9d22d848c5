/*
 * Keeps, in static state, the field configuration and latest values for three kinds of device
 * output: power-module rows, getpwr system data and cell scan data. The configured field lists are
 * created empty here and exposed through getters. ConfigPwrsDataReg reads the title line of a
 * module response and matches each column heading to a configured field. It keeps the matched
 * fields in column order and joins their regex parts into PwrsRgxString. InitialiseDict must run
 * after the lists are filled, because the getpwr value accessors find fields through the
 * key-to-index maps it builds. The save and header methods flatten configured values and the
 * scanned module arrays into rows for the log, and the classes at the end hold field templates
 * read from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BatteryView.Utilities
{
    public static class PwrCellInfo
    {
        /// <summary>
        /// 数据段启始行标志
        /// </summary>
        private static string[] _strPwrsRegStartFlag;
        private const string _strRegEndFlag = "Command completed successfully";

        /// <summary>
        /// 配置的设备状态类型信息列表
        /// </summary>
        private static List<DataFieldInfo> _listDevInfoDataFieldInfo;

        /// <summary>
        /// 配置文件中的模块数据域 list
        /// </summary>
        private static List<DataFieldInfo> _listConfigedPwrDataFieldInfo;

        /// <summary>
        /// 模块列表(已配模块)
        /// </summary>
        private static List<DataFieldInfo> _listRegedPwrsFieldInfo;

        /// <summary>
        /// 模块 regex
        /// </summary>
        private static string _strPwrRgx;

        private static int _regPwrEndIndex;

        /// <summary>
        /// user input 的 regex 转换成的 .NET 可使用的regex 并且整理过的
        /// </summary>
        private static string _advChgRgxString;

        private static string _advDischgRgxString;

        /// <summary>
        /// 扫描模块数据时读到的数据
        /// </summary>
        private static object[] _arrPwrsScannedData;

        /// <summary>
        /// 显示区 display area
        /// 用来存放哪些不变化的数据
        /// </summary>
        private static object[] _arrDispPwrsData;

        /// <summary>
        /// 数据捕获分析，根据指定的带正则的文件
        /// get the matched data 我们叫他configedarrptr 
        /// </summary>
        private static object[] _arrConfigedPwrsData;

        /// <summary>
        /// 扫描模块集合
        /// </summary>
        private static PwrsDataInfoCollection _pwrsDataInfoCollection;

        private static PwrDataInfoCollection _pwrDataInfoCollection;

        /// <summary>
        /// 配置的 GetPwrSys 数据域 list
        /// </summary>
        private static List<DataFieldInfo> _listConfigedGetPwrSysDataFieldInfo;

        /// <summary>
        ///  配置的 CellScan 数据域 list
        /// </summary>
        private static List<DataFieldInfo> _listConfigedCellDataFieldInfo;

        /// <summary>
        /// CellScan命令每次扫描所得到的 field 集合
        /// </summary>
        private static List<Dictionary<DataType, object>> _listDictCellScanDataFieldInfo;

        /// <summary>
        /// cell data 的启始index 不收指定正则的数据域 regex的影响
        /// </summary>
        private static int _cellRegStart;

        /// <summary>
        /// cell data 的启始index 不收指定正则的数据域 regex的影响
        /// </summary>
        private static int _cellRegEnd;

        /* getpwr 命令返回的数据部分(系统命令 ：获取硬件信息，09，05) */

        /// <summary>
        /// getpwr(硬件) 数据中的 第一部分 开始 和 结束 index
        /// </summary>
        private static int _getpwrStart1;

        private static int _getpwrEnd1;

        /// <summary>
        /// getpwr(硬件) 数据中的 第二部分 开始 和 结束 index
        /// </summary>
        private static int _getpwrStart2;

        private static int _getpwrEnd2;

        /// <summary>
        /// These map each field's Key to its position in the configured getpwr list and the
        /// configured pwr list. InitialiseDict fills them and keeps the first position when keys
        /// repeat.
        /// </summary>
        private static Dictionary<object, int> _dictGetpwrSysDataKeyIndex = new Dictionary<object, int>();
        private static Dictionary<object, int> _dictPwrDataKeyIndex = new Dictionary<object, int>();

        #region barcode

        public static string BarCodeSetCmd { get; set; }
        public static bool BarCodeSetResult { get; set; }

        #endregion

        public static bool IsInitialized { get; set; }

        /// <summary>
        /// 设备状态信息列表
        /// </summary>
        public static List<DataFieldInfo> ListDevInfoDataFieldInfo
        {
            get { return _listDevInfoDataFieldInfo; }
        }

        public static string RegEndFlag
        {
            get { return _strRegEndFlag; }
        }

        public static List<DataFieldInfo> ListConfigedPwrDataFieldInfo
        {
            get { return _listConfigedPwrDataFieldInfo; }
        }

        public static List<DataFieldInfo> ListRegedPwrsDataFieldInfo
        {
            get { return _listRegedPwrsFieldInfo; }
        }

        /// <summary>
        ///模块列表
        /// </summary>
        public static string PwrsRgxString
        {
            get { return _strPwrRgx; }
        }

        public static int RegEndIndex
        {
            get { return _regPwrEndIndex; }
        }

        public static string[] PwrsRegStartFlag
        {
            get { return _strPwrsRegStartFlag; }
        }

        /// <summary>
        /// ConfigPwrsDataReg sets this to the flag it found in the title line; it stays null before
        /// the first call.
        /// </summary>
        public static string RealPwrsRegStartFlag { get; set; }

        /// <summary>
        /// 配置文件解析, 实际数据获取，数据在这个list 中(对应每个模块的数据集合), 是份拷贝
        /// </summary>
        public static object[] ArrPwrsScannedData
        {
            get { return _arrPwrsScannedData; }
            set { _arrPwrsScannedData = value; }
        }

        public static object[] ArrPwrsDisplayData
        {
            get { return _arrDispPwrsData; }
            set { _arrDispPwrsData = value; }
        }

        public static object[] ArrPwrsConfigedData
        {
            get { return _arrConfigedPwrsData; }
            set { _arrConfigedPwrsData = value; }
        }


        /// <summary>
        /// 平均电压(对应每个模块有几个电压读数)
        /// </summary>
        public static double AvgVolt { get; set; }

        /// <summary>
        /// 总电流
        /// </summary>
        public static double TotalCurr { get; set; }

        /// <summary>
        /// 各模块的电压读数数据
        /// </summary>
        public static double[] PwrsVolt { get; set; }

        /// <summary>
        /// 各模块的电流读数数据
        /// </summary>
        public static double[] PwrsCurr { get; set; }

        /// <summary>
        /// 扫描到的各模块
        /// </summary>
        public static PwrsDataInfoCollection PwrsDataInfoCollectionCollection
        {
            get { return _pwrsDataInfoCollection; }
        }

        /// <summary>
        /// 配置的GetPwrSys列表，用来存放数据的 List {种类，显示或存储，对应数据}
        /// </summary>
        public static List<DataFieldInfo> ListConfigedGetPwrSysDataFieldInfo
        {
            get { return _listConfigedGetPwrSysDataFieldInfo; }
        }

        /// <summary>
        /// 配置的数据域列表
        /// </summary>
        public static List<DataFieldInfo> ListConfigedCellDataFieldInfo
        {
            get { return _listConfigedCellDataFieldInfo; }
        }

        public static List<Dictionary<DataType, object>> ListDictCellScanDataFieldInfo
        {
            get { return _listDictCellScanDataFieldInfo; }
        }

        /// <summary>
        /// cell总数
        /// </summary>
        public static int CellCount { get; set; }

        public static int CellRegStart
        {
            get { return _cellRegStart; }
            set { _cellRegStart = value; }
        }

        public static int CellRegEnd
        {
            get { return _cellRegEnd; }
            set { _cellRegEnd = value; }
        }

        public static int GetpwrStart1
        {
            get { return _getpwrStart1; }
            set { _getpwrStart1 = value; }
        }

        public static int GetpwrEnd1
        {
            get { return _getpwrEnd1; }
            set { _getpwrEnd1 = value; }
        }

        public static int GetpwrStart2
        {
            get { return _getpwrStart2; }
            set { _getpwrStart2 = value; }
        }

        public static int GetpwrEnd2
        {
            get { return _getpwrEnd2; }
            set { _getpwrEnd2 = value; }
        }

        /// <summary>
        /// 获取指定类型命令的集合
        /// </summary>
        public static List<CommandDataFieldListInfo> CommandDataFieldListInfoList
        {
            // Null until InitializeCommandDataInfoListList runs, since the constructor does not
            // create this list.
            get { return _commandDataFieldListInfoList; }
        }

        static PwrCellInfo()
        {
            // Default title-row flags; the trailing space in each is part of the text searched
            // for. ConfigPwrTitleRowFlag can replace them.
            _strPwrsRegStartFlag = new[] {"No Volt ", "Power Volt "};
            _cellRegStart = 0;
            _cellRegEnd = 0;
            _getpwrStart1 = 0;
            _getpwrEnd1 = 0;
            _getpwrStart2 = 0;
            _getpwrEnd2 = 0;
            IsInitialized = false;

            _listDevInfoDataFieldInfo = new List<DataFieldInfo>();

            _listConfigedPwrDataFieldInfo = new List<DataFieldInfo>();

            _listRegedPwrsFieldInfo = new List<DataFieldInfo>();

            _listConfigedPwrDataFieldInfo = new List<DataFieldInfo>();

            _listRegedPwrsFieldInfo = new List<DataFieldInfo>();

            _listConfigedGetPwrSysDataFieldInfo = new List<DataFieldInfo>();

            _listConfigedCellDataFieldInfo = new List<DataFieldInfo>();

            _listDictCellScanDataFieldInfo = new List<Dictionary<DataType, object>>();

            _pwrsDataInfoCollection = new PwrsDataInfoCollection();
        }




        /// <summary>
        /// reset the ptr
        /// </summary>
        public static void ResetPwrsDataArr()
        {
            // Clears every slot to null but keeps the array lengths. All three arrays must have
            // been assigned through their setters first, since none of them is created in this
            // class.
            for (var i = 0; i < _arrPwrsScannedData.Count(); i++) _arrPwrsScannedData.SetValue(null, i);

            for (var i = 0; i < _arrDispPwrsData.Count(); i++)
                _arrDispPwrsData.SetValue(null, i);

            for (var i = 0; i < _arrConfigedPwrsData.Count(); i++)
                _arrConfigedPwrsData.SetValue(null, i);
        }

        /// <summary>
        /// 配置 Regex
        /// </summary>
        /// <param name="reader"></param>
        /// <exception cref="Exception"></exception>
        public static void ConfigAdvCurrRgxString(XmlReader reader)
        {
            // Both attributes are read from the reader's current element, and the first missing
            // one throws. After a successful MoveToAttribute, the reader stays on that attribute
            // rather than on the element.
            if (reader.MoveToAttribute("AdvChgRgxString"))
            {
                _advChgRgxString = reader.Value;
            }
            else
            {
                throw new Exception(
                    "config file contains no 'AdvChgRgxString 'please configurate 'AdvCurrConfig part' in file:@\\Configs\\RegoutConfig.xml");
            }

            if (reader.MoveToAttribute("AdvDischgRgxString"))
            {
                _advDischgRgxString = reader.Value;
            }
            else
            {
                throw new Exception(
                    "config file contains no 'AdvDischgRgxString 'please configurate 'AdvCurrConfig part'in file:@\\Configs\\RegoutConfig.xml");
            }
        }

        public static void ConfigPwrTitleRowFlag(Dictionary<string, string> attrDict)
        {
            string val = string.Empty;
            if (XmlUtilities.XmlUtilities.CheckAttriVal(attrDict, "TitleRowFlag", out val, true))
            {
                // A missing or empty value, or one made only of separators, keeps the current
                // flags.
                if (!string.IsNullOrEmpty(val))
                {
                    // Splits on both the ASCII comma and the full-width comma without trimming, so
                    // "No Volt ,Power Volt " gives two flags that keep their trailing spaces.
                    var strArr = val.Split(new[] {',', '，'}, StringSplitOptions.RemoveEmptyEntries);
                    if (strArr.Length != 0)
                    {
                        _strPwrsRegStartFlag = new string[strArr.Length];
                        strArr.CopyTo(_strPwrsRegStartFlag, 0);
                    }
                }
            }
        }

        /// <summary>
        /// process the buffer extracted from instr to get regex we need
        /// </summary>
        /// <param name="buffer"></param>
        public static void ConfigPwrsDataReg(string buffer)
        {
            // The count is taken up front; the list's length does not change in this method, only
            // the order of its matched entries.
            var columnConfigedCount = _listConfigedPwrDataFieldInfo.Count;
            var matchedLine = string.Empty;
            //readed each line
            string[] separatorOfLine = {"\r\n", "\n\r", "\n"};
            string[] separatorOfField = {" "};
            // Lines split on either line-ending order or a bare line feed, and blank lines are
            // dropped.
            var lines = buffer.Split(separatorOfLine, StringSplitOptions.RemoveEmptyEntries);

            // The matched list and flags are rebuilt on every call, so a previous device's columns
            // and their order do not carry over.
            _listRegedPwrsFieldInfo.Clear();
            _listConfigedPwrDataFieldInfo.ForEach(field => field.IsMatched = false);

            //find the title line of power block
            bool foundPowerBlockTitleLine = false;
            // The first line that contains any flag wins. Within a line the flags are tried in
            // array order, and RealPwrsRegStartFlag records which one matched.
            for (int i = 0; i < lines.Length; i++)
            {
                for (int j = 0; j < _strPwrsRegStartFlag.Length; j++)
                {
                    if (lines[i].Contains(_strPwrsRegStartFlag[j]))
                    {
                        foundPowerBlockTitleLine = true;
                        matchedLine = lines[i];
                        RealPwrsRegStartFlag = _strPwrsRegStartFlag[j];
                        break;
                    }
                }
                if (foundPowerBlockTitleLine) { break; }
            }

            //line without any space ,we stop here
            string[] columns = matchedLine.Trim().Split(separatorOfField, StringSplitOptions.RemoveEmptyEntries);
            if (columns.Length == 0)
            {
                throw new Exception(
                    "the program can not find a line that contains:\r\n" + string.Join(", ", _strPwrsRegStartFlag) + ", in " + buffer);
            }

            //get a copy of the configed data field info
            DataFieldInfo[] configedDataFieldInfoCopy = new DataFieldInfo[_listConfigedPwrDataFieldInfo.Count];
            _listConfigedPwrDataFieldInfo.CopyTo(configedDataFieldInfoCopy);
            List<int> indexListInConfigedReg = new List<int>();

            var index = -1;

            for (var i = 0; i < columns.Length; i++)
            {
                bool foundLine = false;

                // Only fields with PartRgx set and a non-empty Name can claim a column, and the
                // comparison with the trimmed column is exact and case-sensitive.
                for (var j = 0; j < columnConfigedCount; j++)
                {
                    DataFieldInfo datafield = configedDataFieldInfoCopy[j];
                    var fieldName = datafield.Name;
                    if (datafield.PartRgx && !string.IsNullOrEmpty(fieldName))
                    {
                        if (columns[i].Trim() == fieldName)
                        {
                            foundLine = true;
                            index = j; //get the valid index in the configed list
                            // A field whose Key is already matched is passed over and the search
                            // goes on, so a heading that appears twice claims two configured
                            // fields with that Name. When no second such field exists, the
                            // repeated heading still counts as found but adds nothing.
                            if (-1 ==
                                _listRegedPwrsFieldInfo.FindIndex(
                                    dtFieldInfo => dtFieldInfo.Key == datafield.Key)
                                )
                            {
                                datafield.IsMatched = true;
                                //add into the matched list ,and buid a matched field order list at same time
                                _listRegedPwrsFieldInfo.Add(datafield.Copy());
                                indexListInConfigedReg.Add(index);

                                // The Appendix fields right after this one in the configuration
                                // belong to its column: the first of them not matched yet follows
                                // it in the matched list and in the order list.
                                for (int k = index + 1; k < columnConfigedCount && configedDataFieldInfoCopy[k].Appendix; k++)
                                {
                                    DataFieldInfo appendix = configedDataFieldInfoCopy[k];
                                    if (-1 ==
                                        _listRegedPwrsFieldInfo.FindIndex(
                                            dtFieldInfo => dtFieldInfo.Key == appendix.Key))
                                    {
                                        appendix.IsMatched = true;
                                        _listRegedPwrsFieldInfo.Add(appendix.Copy());
                                        indexListInConfigedReg.Add(k);
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }

                // Every column of the title line must match some configured Name. One unknown
                // heading aborts the method after the matched list has been partly rebuilt.
                if (!foundLine)
                {
                    throw new Exception(
                        "the column of  '" + columns[i] +
                        " ' of pwr commandline is not contained in config file,\r\n" +
                        "please configurate file:@\\Configs\\RegoutConfig.xml");
                }
            }

            //put the changed info into orginal list ,that the order of fields were adjusted.
            int[] orderIndexArr = new int[indexListInConfigedReg.Count];
            indexListInConfigedReg.CopyTo(orderIndexArr);
            indexListInConfigedReg.Sort();
            for (int i = 0; i < indexListInConfigedReg.Count; i++)
            {
                _listConfigedPwrDataFieldInfo[indexListInConfigedReg[i]] = configedDataFieldInfoCopy[orderIndexArr[i]];
            }

            // PwrsRgxString is rebuilt from the matched list, so its parts follow the title line's
            // column order.
            ConfigPwrRegex(_listRegedPwrsFieldInfo);
        }

        public static void ConfigCellElementIndex(XmlReader reader)
        {
            // A missing attribute throws, and int.Parse throws on a non-numeric value. When only
            // CellRegEnd is missing, the new CellRegStart has already been stored.
            if (reader.MoveToAttribute("CellRegStart"))
            {
                _cellRegStart = int.Parse(reader.Value);
            }
            else
            {
                throw new Exception("CellRegStart is null");
            }

            if (reader.MoveToAttribute("CellRegEnd"))
            {
                _cellRegEnd = int.Parse(reader.Value);
            }
            else
            {
                throw new Exception("CellRegEnd is null");
            }
        }

        public static void ConfigPwrSysIndex(XmlReader reader)
        {
            if (reader.MoveToAttribute("Start1"))
            {
                _getpwrStart1 = int.Parse(reader.Value);
            }
            else
            {
                throw new Exception("Start1 is null");
            }
            if (reader.MoveToAttribute("End1"))
            {
                _getpwrEnd1 = int.Parse(reader.Value);
            }
            else
            {
                throw new Exception("End1 is null");
            }

            // Equal start and end pass; only a start greater than its end is rejected.
            if (_getpwrStart1 > _getpwrEnd1)
            {
                throw new Exception("invalid values of Start1 and End1");
            }


            if (reader.MoveToAttribute("Start2"))
            {
                _getpwrStart2 = int.Parse(reader.Value);
            }
            else
            {
                throw new Exception("Start2 is null");
            }

            if (reader.MoveToAttribute("End2"))
            {
                _getpwrEnd2 = int.Parse(reader.Value);
            }
            else
            {
                throw new Exception("End2 is null");
            }

            if (_getpwrStart2 > _getpwrEnd2)
            {
                throw new Exception("invalid values of Start2 and End2");
            }
        }

        /// <summary>
        /// Joins the RegexStr of each listed field that has one and has PartRgx set, putting \s+
        /// after every such part except the list's last entry.
        /// </summary>
        private static void ConfigPwrRegex(List<DataFieldInfo> list)
        {
            var spaceRgx = @"\s+";
            _strPwrRgx = string.Empty;
            //配置完正则之后将正则连接起来变成 :
            // "^(?<EleVolt>[\d.]+)\s+(?<Current>[\d.]+)\s+....

            for (var i = 0; i < list.Count; i++)
            {
                if (list.ElementAt(i).RegexStr != null && list[i].PartRgx)
                    _strPwrRgx = _strPwrRgx + list.ElementAt(i).RegexStr + (i == list.Count - 1 ? "" : @"\s+");
            }

            // When the list's last entry was skipped, the part before it left a trailing \s+,
            // which is removed here. For parts a and b followed by a field with no RegexStr,
            // "a\s+b\s+" becomes "a\s+b". At most one separator can trail, since separators follow
            // included parts only.
            var length = _strPwrRgx.LastIndexOf(spaceRgx);
            if (_strPwrRgx.EndsWith(spaceRgx))
            {
                _strPwrRgx = _strPwrRgx.Remove(length, spaceRgx.Length);
            }
        }

        public static DataFieldInfo RetrievePwrFieldData(DataType type)
        {
            // Searches the matched list, not the configured one. It returns null for a type whose
            // column was absent from the last title line, or before ConfigPwrsDataReg has run.
            // With several fields of the type, the first in column order is returned.
            var dataFieldInfo = _listRegedPwrsFieldInfo.Find(field => field.DataFieldType == type);
            return dataFieldInfo == null ? null : dataFieldInfo;
        }

        /// <summary>
        /// 根据类型获取数据域信息
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public static DataFieldInfo RetrieveGetPwrSysFieldData(DataType datatype)
        {
            // Returns the first configured getpwr field of the given type, or null when none has
            // it; the search covers fields whether or not they are shown or saved.
            var index = _listConfigedGetPwrSysDataFieldInfo.FindIndex(field => field.DataFieldType == datatype);
            if (index != -1)
            {
                return _listConfigedGetPwrSysDataFieldInfo[index];
            }

            return null;
        }

        /// <summary>
        /// gpt
        /// </summary>
        /// <param name="isTitles"></param>
        /// <param name="disp"></param>
        public static List<object> GetGetpwrDataHeaderTitles(bool isTitles, bool disp)
        {
            // disp picks the filter, WillShow for display or WillSave for the log, and isTitles
            // picks ColName or Value. A header row and a value row built with the same disp
            // therefore line up entry for entry in configured order.
            int fieldCount = _listConfigedGetPwrSysDataFieldInfo.Count;
            List<Object> titles = new List<Object>();

            for (int i = 0; i < fieldCount; i++)
            {
                DataFieldInfo info = _listConfigedGetPwrSysDataFieldInfo[i];
                if (disp)
                {
                    if (info.WillShow)
                    {
                        if (isTitles)
                        {
                            titles.Add(_listConfigedGetPwrSysDataFieldInfo[i].ColName);
                        }
                        else
                        {
                            titles.Add(_listConfigedGetPwrSysDataFieldInfo[i].Value);
                        }
                    }
                }
                else
                {
                    if (info.WillSave)
                    {
                        if (isTitles)
                        {
                            titles.Add(_listConfigedGetPwrSysDataFieldInfo[i].ColName);
                        }
                        else
                        {
                            titles.Add(_listConfigedGetPwrSysDataFieldInfo[i].Value);
                        }
                    }
                }
            }

            return titles;
        }

        /// <summary>
        /// to get powerdata 
        /// </summary>
        /// <returns></returns>
        public static object[] GetPwrDataForSave()
        {
            // Needs ArrPwrsScannedData assigned, and each non-null slot must hold a List<object>
            // or the cast throws InvalidCastException.
            var count = _arrPwrsScannedData.Length;
            object[] dataLog = new object[count];

            for (var i = 0; i < count; i++)
            {
                var pwrs = _arrPwrsScannedData[i];
                if (pwrs != null)
                {
                    // ToArray and CopyTo each make a new array, so the row arrays are new on every
                    // call while the values in them are the same objects as in the lists.
                    var pwr = ((List<object>) pwrs).ToArray();
                    if (pwr != null)
                    {
                        object[] values = new object[pwr.Length];
                        pwr.CopyTo(values, 0);
                        dataLog[i] = values;
                    }
                    else dataLog[i] = null;
                }
                else dataLog[i] = null;

            }
            return dataLog;
        }

        public static List<object> GetPwrDataHeaderTitles()
        {
            var count = _listConfigedPwrDataFieldInfo.Count;
            var titles = new List<object>();
            for (var i = 0; i < count; i++)
            {
                var item = _listConfigedPwrDataFieldInfo[i];
                if (item.WillSave)
                {
                    // Fields with PartRgx set appear only if the last title line matched them;
                    // fields without it appear whenever WillSave is set. The order follows the
                    // configured list, which ConfigPwrsDataReg puts in column order for matched
                    // fields.
                    if (item.PartRgx && !item.IsMatched)
                    {
                        continue;
                    }
                    titles.Add(item.ColName);
                }
            }
            return titles;
        }

        /// <summary>
        /// 外界调用获取数据用来保存 getpwr( of hardware ) data
        /// </summary>
        /// <returns></returns>
        public static object[] GetGetpwrDataForSave(bool willSaveCellData)
        {
            var getpwrDataCount = _listConfigedGetPwrSysDataFieldInfo.Count;
            var cellDataCount = _listDictCellScanDataFieldInfo.Count;
            // With five getpwr fields and two cell dictionaries the array has seven entries, or
            // five when cell data is not saved. Every getpwr value is included whatever its
            // WillSave flag.
            var logData = new object[(getpwrDataCount) + (willSaveCellData ? cellDataCount : 0)];
            for (var i = 0; i < getpwrDataCount; i++)
            {
                logData[i] = _listConfigedGetPwrSysDataFieldInfo[i].Value;
            }

            if (willSaveCellData)
            {
                // Cell strings start right after the getpwr values, so entry i reads dictionary i
                // minus getpwrDataCount.
                for (var i = getpwrDataCount; i < getpwrDataCount + cellDataCount; i++)
                {
                    Dictionary<DataType, object> dict = _listDictCellScanDataFieldInfo[i - getpwrDataCount];
                    string cellinfo = string.Empty;
                    for (int j = 0; j < dict.Count; j++)
                    {
                        // Each dictionary becomes one string of its values joined by slashes in
                        // enumeration order, so values 3.2, 3.3 and 25 give "3.2/3.3/25".
                        cellinfo = cellinfo + (dict.ElementAt(j).Value) + (j == dict.Count - 1 ? "" : "/");

                    }
                    logData[i] = cellinfo;
                }
            }
            return logData;
        }

        /// <summary>
        /// 初始化 group operation 方便反复 使用
        /// </summary>
        public static void InitialiseDict()
        {
            // Rebuilds both maps from scratch, so it must run again after fields are added to
            // either list; a duplicate Key keeps its first position.
            _dictGetpwrSysDataKeyIndex.Clear();
            for (int i = 0; i < _listConfigedGetPwrSysDataFieldInfo.Count; i++)
                if(!_dictGetpwrSysDataKeyIndex.ContainsKey(_listConfigedGetPwrSysDataFieldInfo[i].Key))
                    _dictGetpwrSysDataKeyIndex.Add(_listConfigedGetPwrSysDataFieldInfo[i].Key, i);

            _dictPwrDataKeyIndex.Clear();
            // These positions are not refreshed when ConfigPwrsDataReg reorders the configured pwr
            // list, and Get_PwrFieldVal uses this map only to test whether a key is known.
            for (int i = 0; i < _listConfigedPwrDataFieldInfo.Count; i++)
                if (!_dictPwrDataKeyIndex.ContainsKey(_listConfigedPwrDataFieldInfo[i].Key))
                    _dictPwrDataKeyIndex.Add(_listConfigedPwrDataFieldInfo[i].Key, i);
        }

        public static void SetGetpwrFieldVal(object key, object val)
        {
            if (_dictGetpwrSysDataKeyIndex != null)
            {
                // An unknown key, or one added after InitialiseDict last ran, is ignored without
                // error.
                if (_dictGetpwrSysDataKeyIndex.Keys.Contains(key))
                {
                    var index = _dictGetpwrSysDataKeyIndex[key];
                    if (index != -1 && index < _listConfigedGetPwrSysDataFieldInfo.Count)
                    {
                        var dataFieldInfo = _listConfigedGetPwrSysDataFieldInfo[index];
                        if (dataFieldInfo != null)
                        {
                            dataFieldInfo.Value = val;
                        }
                    }
                }
            }
        }

        public static object GetGetpwrFieldVal(object key)
        {
            if (_dictGetpwrSysDataKeyIndex != null)
            {
                // Returns null both for an unknown key and for a field whose Value is null, so
                // callers cannot tell these apart from the result.
                if (_dictGetpwrSysDataKeyIndex.Keys.Contains(key))
                {
                    var index = _dictGetpwrSysDataKeyIndex[key];
                    if (index != -1 && index < _listConfigedGetPwrSysDataFieldInfo.Count)
                    {
                        return _listConfigedGetPwrSysDataFieldInfo[index].Value;
                    }
                    else return null;
                }
                else return null;
            }
            else return null;
        }

        public static object Get_PwrFieldVal(object key)
        {
            if (_dictPwrDataKeyIndex != null)
            {
                // A key must be in the configured pwr list and also in the matched list, or null
                // is returned.
                if (_dictPwrDataKeyIndex.Keys.Contains(key))
                {
                    // The index is looked up in the matched list, whose order and length can differ
                    // from the configured list's.
                    var index = _listRegedPwrsFieldInfo.FindIndex(field => Equals(field.Key, key));
                    if (index != -1 && index < _listRegedPwrsFieldInfo.Count)
                    {
                        return _listRegedPwrsFieldInfo[index].Value;
                    }
                    else return null;
                }
                else return null;
            }
            else return null;
        }

        private static List<CommandDataFieldListInfo> _commandDataFieldListInfoList;

        public static void InitializeCommandDataInfoListList(string fileName)
        {
            // Each call replaces the list, so commands from an earlier file are dropped.
            _commandDataFieldListInfoList = new List<CommandDataFieldListInfo>();
            var commandTypesLists = new List<string>();
            XmlUtilities.XmlUtilities.LoadXmlFile(fileName);
            // The file is loaded through XmlUtilities first, and the calls below read from it by
            // node name without taking the file name again.
            XmlUtilities.XmlUtilities.GetElementNodesName(1, ref commandTypesLists);

            for (var index = 0; index < commandTypesLists.Count; index++)
            {
                var commandInfoList = new List<Dictionary<string, string>>();
                var commandInfo = new Dictionary<string, string>();
                // For each name, one call collects the node's own attributes and the other, given
                // "Item", a list of attribute dictionaries; both go into the new entry together
                // with the name.
                XmlUtilities.XmlUtilities.GetNodesAttrInfos(commandTypesLists[index], ref commandInfo);
                XmlUtilities.XmlUtilities.GetNodesAttrInfos(commandTypesLists[index], "Item",
                    ref commandInfoList);
                var commandInfoDataFieldListInfo = new CommandDataFieldListInfo(commandTypesLists[index],
                    commandInfo, commandInfoList);
                _commandDataFieldListInfoList.Add(commandInfoDataFieldListInfo);
            }
        }
    }


    /// <summary>
    /// some structs orgnized by xml file
    /// </summary>
    public class GetpwrDataCollection : List<DataFieldInfo>
    {
    }

    public class PwrDataInfoCollection : List<DataFieldInfo>
    {
        public PwrDataInfoCollection()
        {
        }

        /// <summary>
        /// 初始化设备模块的数据模板
        /// </summary>
        /// <param name="xmlFilePath"></param>
        public void InitializePwrDataInfo(string xmlFilePath)
        {
            // Appends one DataFieldInfo per attribute dictionary read for "Pwr" with "Item"
            // without clearing first, so calling it twice on one collection duplicates every
            // field.
            XmlUtilities.XmlUtilities.LoadXmlFile(xmlFilePath);
            var attrLists = new List<Dictionary<string, string>>();
            XmlUtilities.XmlUtilities.GetNodesAttrInfos("Pwr", "Item", ref attrLists);
            foreach (var attrList in attrLists)
            {
                var dataFieldInfo = new DataFieldInfo(attrList);
                Add(dataFieldInfo);
            }
        }

        public PwrDataInfoCollection Copy()
        {
            // Builds a new collection of each element's Copy in the same order, so reordering the
            // result leaves this collection untouched.
            var dfic = new PwrDataInfoCollection();
            for (var i = 0; i < Count; i++)
            {
                dfic.Add(this[i].Copy());
            }
            return dfic;
        }
    }

    public class PwrsDataInfoCollection : List<object>
    {
        public PwrsDataInfoCollection()
        {
        }
    }
}
