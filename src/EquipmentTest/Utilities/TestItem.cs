/*
 * A test item is the list of its SubTestItem steps, with names and descriptions stored as
 * '#'-separated alternatives, one per language. The current MultiLanguages.Language chooses the
 * alternative that TestItemName and Description return. AddSubTestItem links each step back to its
 * item, and Copy builds a new item with fresh step objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BatteryView.Utilities;
namespace EquipmentTest.Utilities
{
    public class TestItem : List<SubTestItem>
    {
        private string[] _possibleTestItemNames;
        private string[] _possibleDescriptions;




        #region 构造函数
        public TestItem(string testItemName, string description)
        {
            char[] separator = new char[] { '#' };
            // Empty entries are dropped. With a two-member Language, "A#B" is accepted, while
            // "A##" leaves one name and throws.
            string[] names = testItemName.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            // One name and one description are needed for each language.
            int languages = Enum.GetValues(typeof(Language)).Length;
            if (names.Count() < languages)
            {
                throw new Exception("possible label text count is less than multi-language count");
            }
            _possibleTestItemNames = names;
            string[] descriptions = description.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            if (descriptions.Count() < languages)
            {
                throw new Exception("possible description text count is less than multi-language count");
            }
            _possibleDescriptions = descriptions;
        }
        public object Arg { get; set; }//测试项其他类型信息
        public string DeviceName { get; set; }
        /// <summary>
        /// Leaves the name and description arrays null, so TestItemName and Description throw until
        /// the setters fill them, as Copy does.
        /// </summary>
        public TestItem()
        {
        }
        #endregion

        #region	函数
        public void AddSubTestItem(SubTestItem item)
        {
            // The first name is used whatever the current language is.
            item.ParentItemName = this._possibleTestItemNames[0];//相当于所有大项中的子项的父类名都是相同的
            item.Parent = this;
            this.Add(item);
        }
        #endregion

        #region 属性
        public string[] PossibleTestItemNames
        {
            set { _possibleTestItemNames = value; }
        }
        public string[] PossibleDescriptions
        {
            set { _possibleDescriptions = value; }
        }
        /// <summary>
        /// The current language's int value indexes the names array, and an index past its end
        /// throws.
        /// </summary>
        public string TestItemName
        {
            get { return _possibleTestItemNames[(int)BatteryView.Utilities.MultiLanguages.Language]; }
        }
        public int Index { get; set; }
        public bool Result { get; set; }
        public SubTestItem SubTestItem { get; set; }

        /// <summary>
        /// Adds up nTime over the steps; TotalTime is a separate stored value and is not updated
        /// here.
        /// </summary>
        public int GetTotalTime
        {
            get
            { int totaltime = 0;
                foreach (SubTestItem subitem in this)
                {
                    totaltime +=subitem.nTime;
                }
                return totaltime;
            }

        }
        public int TotalTime { get; set; }//测试总的所需的时间，包含返回值监听的超时时间
        public string Description
        {
            get { return _possibleDescriptions[(int)BatteryView.Utilities.MultiLanguages.Language]; }
        }
        #endregion
        /// <summary>
        /// The name arrays, description arrays and Arg are shared with the original rather than
        /// copied. Each step is rebuilt through the value constructor, so the copy's steps belong
        /// only to the copy. Result, TotalTime and SubTestItem are not carried over, nor are the
        /// steps' IsPause and IsFinished.
        /// </summary>
        public TestItem Copy()
        {
            TestItem testitem = new TestItem();
            testitem.PossibleTestItemNames = this._possibleTestItemNames;
            testitem.Arg = this.Arg;
            testitem.DeviceName = this.DeviceName;
            testitem.PossibleDescriptions = this._possibleDescriptions;
            testitem.Index = this.Index;

            for (int i = 0; i < this.Count; i++)
            {
                SubTestItem subitem = new SubTestItem(this[i].PassType, this[i].nTime, this[i].StrCommand, this[i].WithCmdVal, this[i].Pre_Prompt, this[i].Post_Prompt);
                subitem.Parent = testitem;
                subitem.ParentItemName = testitem.TestItemName;
                testitem.Add(subitem);
            }
            return testitem;
        }
    }
}
