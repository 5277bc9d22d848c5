/*
 * Describes one step of a test item (pass type, wait time, command and prompts) and decides from a
 * device reply buffer whether the step passed. GetResult and GetPhantomResult both match
 * delegateGetResult, so a caller can store either one in GetResultHandle. Each maps the PassType
 * to a text check, and the Calc case of GetResult picks a parsing check by the static
 * PareItemName. The static fields PareItemName, strDeviceName and AmbientTempr are shared by all
 * steps and read by the Calc checks, so they must hold the current device's values before
 * evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace EquipmentTest.Utilities
{
    /// <summary>
    /// 各测试项的子项
    /// </summary>
    public class SubTestItem
    {
        /// <summary>
        /// These markers are found with Contains, so they may appear anywhere in the buffer, and
        /// matching is case-sensitive.
        /// </summary>
        private const string strPass = "Test result:pass";
        private const string strFail = "Test result:fail";
        private const string strComplete = "Command completed successfully";
        private const string strNocommand = "ralnovex>";
        private const string strRst = "@";

        /// <summary>
        /// 参数为PassType类型,buffer存储的串口数据，ref TestItem 测试项的类型
        /// </summary>
        public delegate bool delegateGetResult(PassType passtype, string buffer, object arg, ref TestItem item);
        private string _subItemName;
        private PassType _passtype;
        private string _strcommand;
        private string _pre_prompt;
        private string _post_prompt;
        private int _ntime;

        /// <summary>
        /// Step attribute names in the XML. DataSerializer keys its shared dictionary by them, and
        /// the dictionary constructor below reads the same keys.
        /// </summary>
        public static string[] ArrSubItemAttrName = new string[] { "PassType", "Time", "Command", "WithCommandVal", "Pre-Prompt", "Post-Prompt" };
        /// <summary>
        /// 从主TestITem中得到的TestItem名
        /// </summary>
        public static string PareItemName;

        /// <summary>
        /// 产品名称
        /// </summary>
        public static string strDeviceName;
        private bool _withCmdVal = false;

        public static int AmbientTempr;
        public static delegateGetResult GetResultHandle;
        /// <summary>
        /// Reads all six keys, so a dictionary lacking one throws KeyNotFoundException.
        /// Convert.ToInt32 turns a null PassType or Time into 0 and throws FormatException on
        /// non-numeric text. WithCommandVal is true only for the exact lower-case "true", and a
        /// missing Command or prompt stays null. Values are copied into fields, so the caller may
        /// reuse the dictionary.
        /// </summary>
        public SubTestItem(Dictionary<string, Object> dictsubItemsAttrs)
        {
            _passtype = (PassType)Convert.ToInt32(dictsubItemsAttrs["PassType"]);
            _ntime = Convert.ToInt32(dictsubItemsAttrs["Time"]);
            _strcommand = (string)dictsubItemsAttrs["Command"];
            if (dictsubItemsAttrs["WithCommandVal"] == null)
            {
                _withCmdVal = false;
            }
            else
            {
                _withCmdVal = (string)dictsubItemsAttrs["WithCommandVal"] == "true";
            }
            _pre_prompt = (string)dictsubItemsAttrs["Pre-Prompt"];
            _post_prompt = (string)dictsubItemsAttrs["Post-Prompt"];
        }

        /// <summary>
        /// TestItem.Copy uses this to make an independent step from another step's values.
        /// </summary>
        public SubTestItem(PassType passtype, int time, string strcommand, bool withCmdVal, string pre_prompt, string post_prompt)
        {
            this._passtype = passtype;
            this._ntime = time;
            this._withCmdVal = withCmdVal;
            this._strcommand = strcommand;
            this._pre_prompt = pre_prompt;
            this._post_prompt = post_prompt;
        }

        /// <summary>
        /// 得到虚拟工步命令的返回值
        /// </summary>
        /// <param name="passtype"></param>
        /// <param name="buffer"></param>
        /// <param name="arg"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool GetPhantomResult(PassType passtype, string buffer, Object arg, ref TestItem item)
        {
            // Runs the same checks as GetResult for the pass types both share, except that a Pass
            // reply containing "tvolt" and "Diff" is judged by its difference figure instead of
            // the pass marker. Fail, Calc and NoCommand fall to default and return false.
            switch (passtype)
            {
                case PassType.Pass:
                    // The figure is the first digit run after "Diff:", and values up to 15 are
                    // accepted, so "Diff: 12" passes and "Diff: 16" fails. A minus sign is not
                    // part of the digit run, so "-20" reads as 20.
                    if (buffer.Contains("tvolt") && buffer.Contains("Diff"))
                    {
                        int index = buffer.IndexOf("Diff:");

                        // "Diff" without "Diff:" fails the step.
                        if (index < 0)
                            return false;
                        string strsub = buffer.Substring(index).Trim();

                        Regex reg = new Regex(@"[0-9]+");
                        string str = reg.Match(strsub).Value;
                        int n = Convert.ToInt32(str);
                        if (n > 15)
                        {
                            return false;
                        }
                        else
                            return true;
                    }
                    return buffer.Contains(strPass);
                case PassType.Complete:
                    return buffer.Contains(strComplete);
                case PassType.None:
                    return true;
                case PassType.Rst:
                    return buffer.Contains(strRst);
                case PassType.TimeoutFail:
                    return buffer.Contains(strComplete);  //虽然是超时，但是做判断,接受超时后，收到strComplete
                default:
                    return false;

            }
        }

        /// <summary>
        /// Most pass types only look for a marker string, None always passes, and Calc hands the
        /// buffer to the check chosen by the parent item name.
        /// </summary>
        public static bool GetResult(PassType passtype, string buffer, Object arg, ref TestItem item)
        {
            switch (passtype)
            {
                case PassType.Pass:
                    return buffer.Contains(strPass);
                case PassType.Complete:
                    return buffer.Contains(strComplete);
                case PassType.TimeoutFail:
                    return buffer.Contains(strComplete);
                case PassType.None:
                    return true;
                case PassType.Rst:
                    return buffer.Contains(strRst);
                case PassType.Fail:
                    return buffer.Contains(strFail);
                case PassType.Calc:
                    // The parent item name strings choose the parser, and an unrecognised or null
                    // PareItemName returns false at the end of the case. The RTC check allows
                    // 300000 ms, which is five minutes, and the barcode check needs arg to be the
                    // scanned code as a string.
                    if (SubTestItem.PareItemName == "电池电压采样测试")
                        return Cellvolt(buffer);
                    else if (SubTestItem.PareItemName == "写入当前时间测试")
                        return CompareTime(buffer);
                    else if (SubTestItem.PareItemName == "RTC功能测试")
                        return CheckRTC(buffer, 300000);
                    else if (SubTestItem.PareItemName == "比较条形码测试")
                        return CompareBarCode(buffer, (string)arg);//第三个参数为扫描仪扫描到的条码
                    else if (SubTestItem.PareItemName == "环境温度采样测试")
                        return CompareAmbientTmper(buffer);
                    else if (SubTestItem.PareItemName == "判断出货容量测试")
                        return CheckCoulomb(buffer);
                    else if (SubTestItem.PareItemName == "版本测试")
                        return CheckVersion(buffer, ref item);


                    return false;
                case PassType.NoCommand:
                    return buffer.Contains(strNocommand);
                default:
                    return false;
            }
        }

        #region      用于计算单体
        /// <summary>
        /// Passes when the first digit run after "Diff:" is at most 10, so "Diff: 8" passes and
        /// "Diff: 11" fails. Digits must follow the label, because an empty match makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static bool Cellvolt(string buffer)
        {
            // A buffer without "Diff:", such as a timeout reply, fails the step.
            int start = buffer.IndexOf("Diff:");
            if (start < 0)
                return false;
            string strSub = buffer.Substring(start).Trim();

            Regex reg = new Regex(@"[0-9]+");
            string str = reg.Match(strSub).Value;

            int n = Convert.ToInt32(str);
            if (n > 10)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// 只用作判别单个值
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="diff"></param>
        /// <returns></returns>
        private static bool CheckRTC(string buffer, int diff)
        {
            // Needs "time" in the buffer and a "yyyy-MM-dd HH:mm:ss" stamp, and the first stamp
            // found is parsed with DateTime.Parse. The step passes only when the stamp is less
            // than diff milliseconds from now, so with diff 300000 a stamp 3 minutes off passes
            // and one 6 minutes off fails.
            if (buffer.Contains("time"))
            {
                Regex reg = new Regex(@"\d{4}-\d{2}-\d{2}\s+\d{2}:\d{2}:\d{2}");
                Match match = reg.Match(buffer);
                if (match.Success)
                {
                    DateTime dt = DateTime.Parse(match.Value);
                    // The device clock may be behind or ahead of now by less than diff.
                    if (Math.Abs(DateTime.Now.Subtract(dt).TotalMilliseconds) >= diff)
                    {
                        return false;
                    }
                    else
                        return true;

                }
            }
            return false;

        }
        private static bool CheckVersion(string buffer, ref TestItem item)
        {
            // Each lookbehind takes the text after its label up to the first character outside the
            // class. The double space in the first label keeps it from matching inside the "Main
            // Soft version" line, and both labels must match or the check fails.
            Regex regSoftVersion = new Regex(@"(?<=(Soft  version\s+:\s+))([a-zA-Z0-9\.\-_\(\)]+)");
            Regex regMainSoftVersion = new Regex(@"(?<=(Main Soft version\s+:\s+))([a-zA-Z0-9\.\-_\(\)]+)");
            Match matchSoft = regSoftVersion.Match(buffer);
            Match matchMainSoft = regMainSoftVersion.Match(buffer);
            if (!matchSoft.Success || !matchMainSoft.Success)
            {
                return false;
            }
            else
            {
                string softVersion = matchSoft.Value.Trim();
                string mainSoftVersion = matchMainSoft.Value;

                // strDeviceName must be non-null here, because markers in the device name pick the
                // expected pair. The first marker requires soft version "V1.10" exactly, and a
                // second name marker swaps the main-version test for a text check on the buffer.
                // The next marker compares both versions case-insensitively against the pair for
                // its sub-variant, and any other name fails.
                if (strDeviceName.Contains("Plus"))
                {
                    if (softVersion == "V1.10")
                    {
                        if (strDeviceName.Contains("南非"))
                            return buffer.Contains("SouthAfrica");
                        else
                            return mainSoftVersion == "B65";
                    }
                    else
                        return false;
                }
                else if (strDeviceName.Contains("US2000B"))
                {
                    if (strDeviceName.Contains("galderex"))
                        return mainSoftVersion.ToLower() == "B63-sysalix01".ToLower() && softVersion.ToLower() == "V1.7".ToLower();
                    else if (strDeviceName.Contains("绿光"))
                        return mainSoftVersion.ToLower() == "B64-selmevia".ToLower() && softVersion.ToLower() == "V1.8".ToLower();
                    else
                        return mainSoftVersion.ToLower() == "B63t".ToLower() && softVersion.ToLower() == "V1.7".ToLower();
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Needs "time" and a "yyyy-MM-dd HH:mm:ss" stamp, and passes when now minus the stamp is
        /// under 1000 ms. A stamp 0.6 s before the check passes, and one 2 s old fails.
        /// </summary>
        private static bool CompareTime(string buffer)
        {
            if (buffer.Contains("time"))
            {
                Regex reg = new Regex(@"\d{4}-\d{2}-\d{2}\s+\d{2}:\d{2}:\d{2}");
                Match match = reg.Match(buffer);
                if (match.Success)
                {
                    DateTime dt = DateTime.Parse(match.Value);
                    if (DateTime.Now.Subtract(dt).TotalMilliseconds >= 1000)
                    {
                        return false;
                    }
                    else
                        return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Requires "tetmp" in the buffer, then takes the first digit run anywhere in the buffer as
        /// the reading, in thousandths of the unit of AmbientTempr. With AmbientTempr 25, a reading
        /// of 31000 differs by 6000 and passes, while 36000 differs by 11000 and fails.
        /// </summary>
        private static bool CompareAmbientTmper(string buffer)
        {
            if (buffer.Contains("tetmp"))
            {
                Regex reg = new Regex(@"\d+");
                Match match = reg.Match(buffer);
                if (match.Success)
                {
                    int value = Convert.ToInt32(match.Value);
                    if (Math.Abs(AmbientTempr * 1000 - value) >= 10000)//误差不能超过10度
                    {
                        return false;
                    }
                    else
                        return true;
                }
            }
            return false;
        }

        private static bool CompareBarCode(string buffer, string barCode)
        {
            // The lookbehind takes the letters, digits, '+' and '_' that follow "Barcode :", and
            // the empty alternative lets a blank code match, which then fails. The comparison with
            // barCode is exact and case-sensitive, so a null barCode never passes.
            Regex reg = new Regex(@"(?<=(Barcode\s+:\s+))(([a-zA-Z+_0-9]+)|)");
            Match match = reg.Match(buffer);
            if (match.Success)
            {
                if (!string.IsNullOrEmpty(match.Value.Trim()))
                {
                    if (match.Value.Trim() == barCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }



        }
        /// <summary>
        /// 判断出货容量
        /// </summary>
        /// <returns></returns>
        private static bool CheckCoulomb(string buffer)
        {
            //满足容量为65-75，即可通过
            int start = 0;
            int end = 0;

            // reg picks out table rows: a number followed by ten whitespace-ended fields. The
            // first 1-3 digit run before a '%' in each row must lie in the range, bounds included,
            // so 65% and 75% pass and 64% fails. A row without such a percentage fails the whole
            // check, and true is returned only when every row passes.
            Regex reg = new Regex(@"[0-9]+[\s]+([0-9a-zA-Z-%]+[\s]+){10}");
            Regex reg2 = new Regex(@"[0-9]{1,3}(?=%)");
            Regex reg3 = new Regex(@"(?<=([0-9]{1,2}\s+))[0-9]{4}");
            MatchCollection mc = reg.Matches(buffer);
            // A buffer with no matching rows, such as an empty reply, fails.
            if (mc.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < mc.Count; i++)
            {
                Match m2 = reg2.Match(mc[i].Value);
                if (m2.Success)
                {
                    int x = -1;
                    if (int.TryParse(m2.Value, out x))
                    {
                        if ((x < 65) || (x > 75))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;


        }
        #endregion


        #region 属性
        /// <summary>
        /// AddSubTestItem sets this to the item's first name, and Copy sets it to the name in the
        /// current language.
        /// </summary>
        public string ParentItemName
        {
            get
            {
                return _subItemName;
            }
            set { _subItemName = value; }
        }
        /// <summary>
        /// AddSubTestItem and Copy set this to the item that owns the step.
        /// </summary>
        public TestItem Parent { get; set; }
        public PassType PassType
        {
            get { return _passtype; }
            set { _passtype = value; }
        }
        public string StrCommand
        {
            get { return _strcommand; }
            set { _strcommand = value; }
        }
        public bool WithCmdVal
        {
            get { return _withCmdVal; }
            set { _withCmdVal = value; }
        }
        public string Pre_Prompt
        {
            get { return _pre_prompt; }
            set { _pre_prompt = value; }
        }
        public string Post_Prompt
        {
            get { return _post_prompt; }
            set { _post_prompt = value; }
        }
        /// <summary>
        /// Step time in the units the caller uses; TestItem.GetTotalTime sums these over its steps.
        /// </summary>
        public int nTime
        {
            get { return _ntime; }
            set { _ntime = value; }
        }
        public Boolean IsPause { get; set; }
        public Boolean IsFinished { get; set; }
        #endregion


    }

}
