/*
 * Tests the plan and data utilities: loading plan XML into TestItem objects, judging command
 * output by pass type, copying items, and round-tripping a tree view and a product table through
 * files. It also tests how the power-data readers register columns from a title line. The tests
 * set static members such as MultiLanguages.Language, SubTestItem.PareItemName and the PwrCellInfo
 * lists. The language and parent name are restored in finally blocks so a failed assertion does
 * not leave them changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BatteryView.Utilities;
using EquipmentTest.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The test-plan and data utilities that other programs call.
    /// </summary>
    public class TestPlanTests
    {
        private static string WriteTemp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Wraps the attributes in a one-Item plan with two Subs. The first Sub sets every
        /// attribute and the second only PassType, Time and Command, so defaults can be checked.
        /// The file is deleted in finally because the refusal tests expect the load to throw.
        /// </summary>
        private static List<TestItem> LoadPlan(string itemAttributes)
        {
            string path = WriteTemp("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Plan>\n  <Item " + itemAttributes + ">\n"
                + "    <Sub PassType=\"0\" Time=\"100\" Command=\"tvolt\" WithCommandVal=\"true\" Pre-Prompt=\"before\" Post-Prompt=\"after\" />\n"
                + "    <Sub PassType=\"1\" Time=\"50\" Command=\"clr\" />\n  </Item>\n</Plan>\n");
            List<TestItem> items = new List<TestItem>();
            try
            {
                new DataSerializer().LoadXmlFileInTestItem(items, path);
            }
            finally
            {
                File.Delete(path);
            }
            return items;
        }

        [Fact]
        public void LoadXmlFileInTestItemReadsItemsSubItemsAndNamesByLanguage()
        {
            // Names and descriptions hold an English and a Chinese part split by '#', and the
            // language setting picks which part the getters return.
            TestItem item = Assert.Single(LoadPlan("Name=\"Voltage test#电压测试\" Description=\"Checks volt#检查电压\""));

            Assert.Equal("Voltage test", item.TestItemName);
            Assert.Equal("Checks volt", item.Description);
            MultiLanguages.Language = Language.CHS;
            try
            {
                Assert.Equal("电压测试", item.TestItemName);
                Assert.Equal("检查电压", item.Description);
            }
            finally
            {
                MultiLanguages.Language = Language.EN;
            }
            Assert.Equal(2, item.Count);
            SubTestItem first = item[0];
            // PassType 0 reads as Pass and 1 as Complete. A missing WithCommandVal gives false and
            // a missing Pre-Prompt gives null.
            Assert.Equal(new object[] { PassType.Pass, 100, "tvolt", true, "before", "after", "Voltage test" },
                new object[] { first.PassType, first.nTime, first.StrCommand, first.WithCmdVal, first.Pre_Prompt, first.Post_Prompt, first.ParentItemName });
            Assert.Equal(new object[] { PassType.Complete, false, null }, new object[] { item[1].PassType, item[1].WithCmdVal, item[1].Pre_Prompt });
        }

        [Fact]
        public void LoadXmlFileInTestItemRefusesTooFewNamesOrDescriptions()
        {
            // A one-part name beside a two-part description throws with "label" in the message.
            // The reverse case throws with "description".
            Assert.Contains("label", Assert.ThrowsAny<Exception>(() => LoadPlan("Name=\"Voltage test\" Description=\"a#b\"")).Message);
            Assert.Contains("description", Assert.ThrowsAny<Exception>(() => LoadPlan("Name=\"a#b\" Description=\"Checks volt\"")).Message);
        }

        [Fact]
        public void GetResultJudgesEachPassType()
        {
            TestItem item = null;
            Func<PassType, string, bool> result = (type, buffer) => SubTestItem.GetResult(type, buffer, null, ref item);

            // Pass needs "Test result:pass" anywhere in the buffer. Complete and TimeoutFail pass
            // on the completion text, and TimeoutFail fails on "timeout". Fail passes on a fail
            // report, Rst needs "reset@", None takes an empty buffer and NoCommand the prompt.
            // TimoutPass gives false even on a pass report.
            Assert.True(result(PassType.Pass, "x Test result:pass"));
            Assert.False(result(PassType.Pass, "Test result:fail"));
            Assert.True(result(PassType.Complete, "Command completed successfully"));
            Assert.True(result(PassType.TimeoutFail, "Command completed successfully"));
            Assert.False(result(PassType.TimeoutFail, "timeout"));
            Assert.True(result(PassType.Fail, "Test result:fail"));
            Assert.True(result(PassType.Rst, "reset@"));
            Assert.True(result(PassType.None, ""));
            Assert.True(result(PassType.NoCommand, "ralnovex>"));
            Assert.False(result(PassType.TimoutPass, "Test result:pass"));
        }

        [Fact]
        public void GetResultChoosesTheCalcCheckByTheParentName()
        {
            TestItem item = null;
            try
            {
                // Calc picks its check by the static parent name. For this name a Diff of 10
                // passes and 11 fails, so the limit is 10 inclusive. Text without a Diff fails.
                SubTestItem.PareItemName = "电池电压采样测试";
                Assert.True(SubTestItem.GetResult(PassType.Calc, "Diff: 10", null, ref item));
                Assert.False(SubTestItem.GetResult(PassType.Calc, "Diff: 11", null, ref item));
                Assert.False(SubTestItem.GetResult(PassType.Calc, "timeout", null, ref item));
                SubTestItem.PareItemName = "判断出货容量测试";
                // This check passes on a line whose tenth whitespace-separated token is 70%, and
                // fails on an empty buffer.
                Assert.True(SubTestItem.GetResult(PassType.Calc, "1 a b c d e f g h 70% j \r\n", null, ref item));
                Assert.False(SubTestItem.GetResult(PassType.Calc, "", null, ref item));
                SubTestItem.PareItemName = "比较条形码测试";
                // The barcode in the buffer is compared with the third argument: SN01 passes
                // against SN01 and fails against SN02.
                Assert.True(SubTestItem.GetResult(PassType.Calc, "Barcode   : SN01", "SN01", ref item));
                Assert.False(SubTestItem.GetResult(PassType.Calc, "Barcode   : SN01", "SN02", ref item));
                SubTestItem.PareItemName = "another item";
                // A parent name with no Calc check gives false.
                Assert.False(SubTestItem.GetResult(PassType.Calc, "Diff: 1", null, ref item));
            }
            finally
            {
                SubTestItem.PareItemName = null;
            }
        }

        [Fact]
        public void GetPhantomResultJudgesEachPassTypeWithTheLooserDiffLimit()
        {
            TestItem item = null;
            Func<PassType, string, bool> result = (type, buffer) => SubTestItem.GetPhantomResult(type, buffer, null, ref item);

            // A Diff of up to 15 passes and 16 fails. "Diff = 3" fails, and a pass report alone
            // passes. Unlike GetResult, Rst needs only "@" and Fail gives false on a fail report.
            Assert.True(result(PassType.Pass, "tvolt Diff: 15"));
            Assert.False(result(PassType.Pass, "tvolt Diff: 16"));
            Assert.False(result(PassType.Pass, "tvolt Diff = 3"));
            Assert.True(result(PassType.Pass, "Test result:pass"));
            Assert.True(result(PassType.Complete, "Command completed successfully"));
            Assert.True(result(PassType.TimeoutFail, "Command completed successfully"));
            Assert.True(result(PassType.Rst, "@"));
            Assert.True(result(PassType.None, ""));
            Assert.False(result(PassType.Fail, "Test result:fail"));
        }

        [Fact]
        public void CopyRebuildsTheSubItemsAndGetTotalTimeSumsThem()
        {
            TestItem item = new TestItem("Volt#电压", "Checks#检查") { Index = 3, DeviceName = "DemoPack" };
            item.AddSubTestItem(new SubTestItem(PassType.Pass, 100, "a", false, null, null));
            item.AddSubTestItem(new SubTestItem(PassType.Rst, 250, "b", true, "p", "q"));

            // GetTotalTime sums the sub-item times: 100 + 250 = 350.
            Assert.Equal(350, item.GetTotalTime);
            TestItem copy = item.Copy();
            Assert.Equal(new object[] { 3, "DemoPack", "Volt", "Checks", 350 },
                new object[] { copy.Index, copy.DeviceName, copy.TestItemName, copy.Description, copy.GetTotalTime });
            Assert.Equal(new[] { "a", "b" }, copy.Select(s => s.StrCommand));
            // Each copied sub-item is a new object whose Parent is the copy, and it keeps its
            // PassType, WithCmdVal and both prompts.
            Assert.All(copy, s => Assert.Same(copy, s.Parent));
            Assert.All(copy, s => Assert.Equal("Volt", s.ParentItemName));
            Assert.NotSame(item[1], copy[1]);
            Assert.Equal(new object[] { PassType.Rst, true, "p", "q" }, new object[] { copy[1].PassType, copy[1].WithCmdVal, copy[1].Pre_Prompt, copy[1].Post_Prompt });
        }

        [Fact]
        public void TreeViewSavedAsXmlLoadsBack()
        {
            TreeView tree = new TreeView();
            TreeNode device = tree.Nodes.Add("DemoPack");
            // The round trip must keep NodeDescription and load item nodes back as ItemNode.
            ItemNode item = new ItemNode("VoltTest") { NodeDescription = "checks the volt" };
            device.Nodes.Add(item);
            item.Nodes.Add("Sub PassType=0;Time=100;Command=tvolt");
            tree.Nodes.Add("OtherPack").Nodes.Add(new ItemNode("BarTest") { NodeDescription = "bar" });
            string path = Path.GetTempFileName();

            new DataSerializer().SerializeTreeViewInXmlFile(tree, path);
            TreeView loaded = new TreeView();
            new DataSerializer().LoadXmlFileInTreeView(loaded, path);

            Assert.Equal(new[] { "DemoPack", "OtherPack" }, loaded.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("BarTest", Assert.Single(loaded.Nodes[1].Nodes.Cast<TreeNode>()).Text);
            TreeNode loadedDevice = loaded.Nodes[0];
            ItemNode loadedItem = Assert.IsType<ItemNode>(Assert.Single(loadedDevice.Nodes.Cast<TreeNode>()));
            Assert.Equal("VoltTest", loadedItem.Text);
            Assert.Equal("checks the volt", loadedItem.NodeDescription);
            Assert.Equal("Sub PassType=0;Time=100;Command=tvolt", Assert.Single(loadedItem.Nodes.Cast<TreeNode>()).Text);
            File.Delete(path);
        }

        [Fact]
        public void ProductTableLoadsBackAndTheDictionaryKeepsTheFirstVersion()
        {
            DataTable table = new DataTable();
            table.Columns.Add("产品名称");
            table.Columns.Add("软件版本");
            table.Rows.Add("PackA", "V1.0");
            table.Rows.Add("电池B", "V2.0");
            table.Rows.Add("PackA", "V1.1");
            string path = Path.GetTempFileName();
            DataSerializer serializer = new DataSerializer();

            serializer.SerializeDataGridView(table, path);
            DataTable loaded = table.Clone();
            // Loading into a clone gives the same columns, so all three rows return in order, the
            // duplicate PackA included.
            serializer.DeserializeDataGridView(loaded, path);
            Dictionary<string, string> dict = new Dictionary<string, string> { { "stale", "x" } };
            // The dictionary is filled from the same file. The stale entry is gone afterwards, and
            // PackA keeps V1.0, the first row's version.
            serializer.DeserializeDictionary(dict, path);

            Assert.Equal(new[] { "PackA V1.0", "电池B V2.0", "PackA V1.1" }, loaded.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
            Assert.Equal(new Dictionary<string, string> { { "PackA", "V1.0" }, { "电池B", "V2.0" } }, dict);
            File.Delete(path);
        }
    }

    public class DataInfoTests
    {
        private static void ConfigurePwrFields(params string[] names)
        {
            // Replaces the configured list with one field per name, each matching a signed integer
            // in a group named after it.
            PwrCellInfo.ListConfigedPwrDataFieldInfo.Clear();
            foreach (string name in names)
            {
                PwrCellInfo.ListConfigedPwrDataFieldInfo.Add(new DataFieldInfo(new Dictionary<string, string> {
                    { "Key", name }, { "Name", name }, { "ColName", name }, { "PartRgx", "true" }, { "WillSave", "true" }, { "RegexStr", "(?<" + name + ">[-\\d]+)" } }));
            }
        }

        [Fact]
        public void ConfigPwrsDataRegOrdersTheFieldsByTheTitleLine()
        {
            ConfigurePwrFields("Volt", "Curr", "Power");

            // The buffer holds the echoed command, then the title line, a data row and the prompt.
            // The double space in the title line makes no difference.
            PwrCellInfo.ConfigPwrsDataReg("pwr\r\nPower Volt  Curr\r\n1 49000 -100\r\nralnovex>");

            // The start flag is the first two titles, each followed by one space. Both lists take
            // the title order, and the pattern joins the field patterns with \s+ in that order.
            Assert.Equal("Power Volt ", PwrCellInfo.RealPwrsRegStartFlag);
            Assert.Equal(new[] { "Power", "Volt", "Curr" }, PwrCellInfo.ListRegedPwrsDataFieldInfo.Select(f => f.Key));
            Assert.Equal(new[] { "Power", "Volt", "Curr" }, PwrCellInfo.ListConfigedPwrDataFieldInfo.Select(f => f.Key));
            Assert.All(PwrCellInfo.ListConfigedPwrDataFieldInfo, f => Assert.True(f.IsMatched));
            Assert.Equal(@"(?<Power>[-\d]+)\s+(?<Volt>[-\d]+)\s+(?<Curr>[-\d]+)", PwrCellInfo.PwrsRgxString);
        }

        [Fact]
        public void ConfigPwrsDataRegKeepsAppendicesAndOnlyTheColumnsOfTheLastDevice()
        {
            ConfigurePwrFields("Volt", "Curr", "Power");
            PwrCellInfo.ListConfigedPwrDataFieldInfo.Insert(1, new DataFieldInfo(new Dictionary<string, string> {
                { "Key", "Unit" }, { "ColName", "Unit" }, { "PartRgx", "true" }, { "Appendix", "true" }, { "WillSave", "true" }, { "RegexStr", "(?<Unit>[a-zA-Z]+)" } }));
            PwrCellInfo.InitialiseDict();

            PwrCellInfo.ConfigPwrsDataReg("Power Volt Curr\r\n1 49000 mV -100");
            // Unit, an appendix with no title of its own, is registered right after Volt, the
            // field it follows in the configured list.
            Assert.Equal(new[] { "Power", "Volt", "Unit", "Curr" }, PwrCellInfo.ListRegedPwrsDataFieldInfo.Select(f => f.Key));
            // A title line with only Power and Volt replaces the first one. Curr drops out of the
            // pattern, the header titles and the field values, while Unit stays after Volt.
            PwrCellInfo.ConfigPwrsDataReg("Power Volt \r\n1 49000 mV");
            PwrCellInfo.ListRegedPwrsDataFieldInfo.ForEach(f => f.Value = f.Key + " value");

            Assert.Equal(@"(?<Power>[-\d]+)\s+(?<Volt>[-\d]+)\s+(?<Unit>[a-zA-Z]+)", PwrCellInfo.PwrsRgxString);
            Assert.Equal(new object[] { "Power", "Volt", "Unit" }, PwrCellInfo.GetPwrDataHeaderTitles());
            Assert.Equal(new object[] { "Volt value", "Unit value", null }, new[] { "Volt", "Unit", "Curr" }.Select(PwrCellInfo.Get_PwrFieldVal));
        }

        [Fact]
        public void ConfigPwrsDataRegRefusesAnUnknownColumnOrAMissingTitleLine()
        {
            ConfigurePwrFields("Power", "Volt");

            // A title naming a column with no configured field throws with that name. A buffer
            // with no title line throws "can not find".
            Assert.Contains("Temp", Assert.ThrowsAny<Exception>(() => PwrCellInfo.ConfigPwrsDataReg("Power Volt Temp\r\n1 2 3")).Message);
            Assert.Contains("can not find", Assert.ThrowsAny<Exception>(() => PwrCellInfo.ConfigPwrsDataReg("1 2 3\r\nralnovex>")).Message);
        }

        [Fact]
        public void DataLogInfoFlagsOnlyRealChanges()
        {
            // The changed flags are static, so each is cleared first. Setting a value to itself
            // leaves the flag false, and only a different value sets it.
            DataLogInfo.IsIntervalChanged = false;
            DataLogInfo.Interval = DataLogInfo.Interval;
            Assert.False(DataLogInfo.IsIntervalChanged);
            DataLogInfo.Interval = DataLogInfo.Interval + 1000;
            Assert.True(DataLogInfo.IsIntervalChanged);

            DataLogInfo.IsSaveContentChanged = false;
            DataLogInfo.WillSaveCellData = DataLogInfo.WillSaveCellData;
            Assert.False(DataLogInfo.IsSaveContentChanged);
            DataLogInfo.WillSaveCellData = !DataLogInfo.WillSaveCellData;
            Assert.True(DataLogInfo.IsSaveContentChanged);
        }

        [Fact]
        public void OriginalLogPathKeepsOneXlsxExtension()
        {
            DataLogInfo.OriginalLogPath = "/tmp/log/scan.xlsx";
            DataLogInfo.IsLogPathChanged = false;
            // Unlike Interval, setting the same path again still sets IsLogPathChanged.
            DataLogInfo.OriginalLogPath = "/tmp/log/scan.xlsx";
            Assert.True(DataLogInfo.IsLogPathChanged);
            Assert.Equal("/tmp/log/scan.xlsx", DataLogInfo.OriginalLogPath);
            // LogPath puts an underscore and ten digits before .xlsx, and a path without an
            // extension gets .xlsx added.
            Assert.Matches(@"^/tmp/log/scan_\d{10}\.xlsx$", DataLogInfo.LogPath);

            DataLogInfo.OriginalLogPath = "/tmp/log/run";
            Assert.Equal("/tmp/log/run.xlsx", DataLogInfo.OriginalLogPath);
        }
    }
}
