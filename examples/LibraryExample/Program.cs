// Uses BatteryView's library parts on files it makes in a temporary folder: a test plan, a plan
// tree, a product/version table and a data table saved through Excel (its stand-in here).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BatteryView;
using EquipmentTest.Utilities;

namespace LibraryExample
{
    public static class Program
    {
        public static void Main()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BatteryViewExample");
            Directory.CreateDirectory(folder);
            DataSerializer serializer = new DataSerializer();

            // A test plan: one item, names and descriptions in English and Chinese, one sub-item.
            string planPath = Path.Combine(folder, "plan.xml");
            File.WriteAllText(planPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Plan>\n"
                + "  <Item Name=\"Barcode test#条码测试\" Description=\"Writes the barcode#写入条码\">\n"
                + "    <Sub PassType=\"0\" Time=\"500\" Command=\"setbar SN0001\" />\n  </Item>\n</Plan>\n");
            List<TestItem> items = new List<TestItem>();
            serializer.LoadXmlFileInTestItem(items, planPath);
            TestItem item = items[0];
            SubTestItem sub = item[0];
            TestItem none = null;
            Console.WriteLine("Plan item: " + item.TestItemName + " (" + item.Description + "), sub-item '" + sub.StrCommand + "' " + sub.PassType);
            Console.WriteLine("Reply 'Test result:pass' passes: " + SubTestItem.GetResult(sub.PassType, "Test result:pass\r\nralnovex>", null, ref none));
            Console.WriteLine("Reply 'Test result:fail' passes: " + SubTestItem.GetResult(sub.PassType, "Test result:fail\r\nralnovex>", null, ref none));

            // The plan as a tree, saved and loaded back.
            TreeView tree = new TreeView();
            ItemNode itemNode = new ItemNode("BarcodeTest") { NodeDescription = "Writes the barcode" };
            tree.Nodes.Add("DemoPack").Nodes.Add(itemNode);
            itemNode.Nodes.Add("Sub PassType=0;Time=500;Command=setbar");
            string treePath = Path.Combine(folder, "tree.xml");
            serializer.SerializeTreeViewInXmlFile(tree, treePath);
            TreeView loadedTree = new TreeView();
            serializer.LoadXmlFileInTreeView(loadedTree, treePath);
            TreeNode loadedItem = loadedTree.Nodes[0].Nodes[0];
            Console.WriteLine("Tree loaded back: " + loadedTree.Nodes[0].Text + " / " + loadedItem.Text
                + " (" + ((ItemNode)loadedItem).NodeDescription + ") / " + loadedItem.Nodes[0].Text);

            // A product/version table, written and read back as a table and as a dictionary.
            DataTable products = new DataTable();
            products.Columns.Add("产品名称");
            products.Columns.Add("软件版本");
            products.Rows.Add("DemoPack", "V1.2");
            products.Rows.Add("DemoPack", "V1.3");
            string productsPath = Path.Combine(folder, "products.xml");
            serializer.SerializeDataGridView(products, productsPath);
            DataTable loadedProducts = products.Clone();
            serializer.DeserializeDataGridView(loadedProducts, productsPath);
            Dictionary<string, string> versions = new Dictionary<string, string>();
            serializer.DeserializeDictionary(versions, productsPath);
            Console.WriteLine("Product table loaded back: " + loadedProducts.Rows.Count + " rows; dictionary: DemoPack = " + versions["DemoPack"]);

            // A data table saved as a workbook; the save runs on a pool thread, so wait for the file.
            DataTable scan = new DataTable();
            scan.Columns.Add("Cell");
            scan.Columns.Add("Volt");
            scan.Rows.Add("1", "3.301");
            scan.Rows.Add("2", "3.298");
            string workbookPath = Path.Combine(folder, "scan.xlsx");
            File.Delete(workbookPath);
            new DataStorage().SaveDataTabletoExcel("Scan", scan, workbookPath, null);
            for (int i = 0; i < 100 && !File.Exists(workbookPath); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(500);
            Console.WriteLine("Workbook " + workbookPath + ":");
            Console.Write(File.ReadAllText(workbookPath));
            Environment.Exit(0);
        }
    }
}
