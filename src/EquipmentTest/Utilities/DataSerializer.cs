/*
 * Saves and loads test configuration and product version lists as XML, and appends log text to a
 * file. The tree is written three levels deep (device, test item, step), with each tree level
 * equal to its element depth. LoadXmlFileInTreeView rebuilds the same shape from that scheme, and
 * LoadXmlFileInTestItem uses it to build TestItem objects with SubTestItem steps. The step loader
 * fills the shared dictsubItemsAttrs for each step element before passing it to the SubTestItem
 * constructor. The product/version pairs written by SerializeDataGridView are read back into
 * either a DataTable or a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data;
using System.IO;
namespace EquipmentTest.Utilities
{
    /// <summary>
    /// 数据的序列化操作（保存和加载）
    /// </summary>
    public class DataSerializer
    {
        public const int ItemElement = 5;
        /// <summary>
        /// Holds one value per step attribute name, keyed by SubTestItem.ArrSubItemAttrName. It is
        /// reused for every step element, which works because the SubTestItem constructor copies
        /// each value into its own fields at once.
        /// </summary>
        private Dictionary<string, object> dictsubItemsAttrs = new Dictionary<string, object>();
        public DataSerializer()
        {
            // Every name is added with a null value, so later lookups by those names find a key.
            // Add would throw if the name array held a duplicate.
            dictsubItemsAttrs.Clear();
            for (int i = 0; i < SubTestItem.ArrSubItemAttrName.Length; i++)
            {
                dictsubItemsAttrs.Add(SubTestItem.ArrSubItemAttrName[i], null);
            }
        }
        public void SerializeTreeViewInXmlFile(TreeView treeView, string filename)
        {
            // An empty tree returns before the writer is created, so no file is created or
            // overwritten.
            if (treeView.Nodes.Count == 0) return;
            // UTF-16 output; the loaders rely on the XML declaration to detect it. Each device is
            // a top-level element, so the file is written as a fragment that may hold several.
            XmlTextWriter textWriter = new XmlTextWriter(filename, Encoding.Unicode);
            try
            {
                // The declaration is written by hand as a processing instruction, ahead of the
                // first device element.
                textWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-16\"");
                SaveNodes(treeView.Nodes, textWriter);
            }
            finally
            {
                textWriter.Close();
            }
        }
        /// <summary>
        /// Walks the tree recursively, and the node's Level picks how it is written. Devices become
        /// elements named by their text, test items add a Description attribute, and steps are
        /// parsed from their text into attributes. A level the switch does not list is skipped
        /// together with its children.
        /// </summary>
        private void SaveNodes(TreeNodeCollection nodesCollection, XmlTextWriter textWriter)
        {
            for (int i = 0; i < nodesCollection.Count; i++)
            {
                TreeNode node = nodesCollection[i];
                switch ((NodeType)node.Level)
                {
                    case NodeType.DeviceName:
                        textWriter.WriteStartElement(node.Text);
                        // The line-break text nodes only lay out the file; both tree and item
                        // loaders act on element nodes alone.
                        textWriter.WriteString("\r\n");
                        SaveNodes(node.Nodes, textWriter);
                        textWriter.WriteString("\r\n");
                        textWriter.WriteEndElement();
                        break;
                    case NodeType.TestItem:
                        textWriter.WriteString("\r\n");
                        textWriter.WriteStartElement(node.Text);
                        // Level-one nodes are expected to be ItemNode so that their
                        // NodeDescription can be saved.
                        ItemNode itemNode = node as ItemNode;
                        textWriter.WriteAttributeString("Description", itemNode.NodeDescription);
                        textWriter.WriteString("\r\n");
                        SaveNodes(node.Nodes, textWriter);
                        textWriter.WriteString("\r\n");
                        textWriter.WriteEndElement();
                        textWriter.WriteString("\r\n");
                        break;
                    case NodeType.SubTestItem:
                        // Step text has the form "Name attr=value;attr=value", which is the form
                        // LoadNodes builds, and the part before the first space becomes the
                        // element name. Text without a space makes IndexOf return -1, and
                        // Substring then throws.
                        string subItemString = node.Text;
                        textWriter.WriteString("\r\n");
                        textWriter.WriteStartElement(subItemString.Substring(0, subItemString.IndexOf(" ")));

                        char[] semiColon = new char[] { ';' };
                        char[] equalSign = new char[] { '=' };
                        // Each ';'-separated part is split on '=' into an attribute name and
                        // value. A part with no '=' leaves nameAndValue with one entry, and the
                        // indexing below throws.
                        string[] subItemParts = subItemString.Substring(subItemString.IndexOf(" ")).Split(semiColon);
                        for (int j = 0; j < subItemParts.Count(); j++)
                        {
                            string[] nameAndValue = subItemParts[j].Split(equalSign);
                            textWriter.WriteAttributeString(nameAndValue[0], nameAndValue[1]);
                        }
                        textWriter.WriteEndElement();
                        textWriter.WriteString("\r\n");
                        break;
                    default:
                        break;
                }
            }//for
        }//SaveNodes()
        /// <summary>
        /// Adds the file's devices after any nodes already in the tree. LoadNodes closes the reader
        /// whether it finishes or fails.
        /// </summary>
        public void LoadXmlFileInTreeView(TreeView treeView, string filename)
        {
            // Read as a fragment, so every top-level device element is loaded.
            XmlTextReader textReader = new XmlTextReader(new FileStream(filename, FileMode.Open, FileAccess.Read), XmlNodeType.Element, null);
            // With no resolver, external entities and DTD references are not fetched.
            textReader.XmlResolver = null;
            LoadNodes(treeView, textReader);
        }

        /// <summary>
        /// Builds nodes by element depth: a device is added at the root, a test item under the last
        /// device, and a step under the last test item of the last device. Elements must therefore
        /// arrive in that nesting order; an item before any device indexes position -1 and throws.
        /// </summary>
        private void LoadNodes(TreeView treeView, XmlTextReader textReader)
        {
            try
            {
                while (textReader.Read())
                {
                    NodeType type = (NodeType)textReader.Depth;
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (type)
                            {
                                case NodeType.DeviceName:
                                    treeView.Nodes.Add(new TreeNode(textReader.Name));
                                    break;
                                case NodeType.TestItem:
                                    ItemNode itemNode = new ItemNode(textReader.Name);
                                    textReader.MoveToContent();
                                    int count = textReader.AttributeCount;
                                    string readVal = "";
                                    // All attribute values are joined with no separator to form
                                    // the description. A file written by SaveNodes holds only the
                                    // Description attribute, so that value passes through
                                    // unchanged.
                                    for (int i = 0; i < count; i++)
                                    {
                                        textReader.MoveToAttribute(i);
                                        readVal += textReader.Value;
                                    }
                                    itemNode.NodeDescription = readVal;
                                    treeView.Nodes[treeView.Nodes.Count - 1].Nodes.Add(itemNode);
                                    break;
                                case NodeType.SubTestItem:
                                    // Rebuilds the step text that SaveNodes expects. For element
                                    // Read with attributes Time="5" and Command="x", nodeText
                                    // becomes "Read Time=5;Command=x;", and the trailing ';' is
                                    // removed when the node is added.
                                    string nodeText = textReader.Name + " ";
                                    textReader.MoveToContent();
                                    int cnt = textReader.AttributeCount;
                                    // A step element with no attributes adds no node.
                                    if (cnt > 0)
                                    {
                                        for (int i = 0; i < cnt; i++)
                                        {
                                            textReader.MoveToAttribute(i);
                                            nodeText = nodeText + textReader.Name + "=" + textReader.Value + ";";
                                        }
                                        int DeviceCount = treeView.Nodes.Count;
                                        int ItemCount = treeView.Nodes[DeviceCount - 1].Nodes.Count;
                                        treeView.Nodes[DeviceCount - 1].Nodes[ItemCount - 1].Nodes.Add(new TreeNode(nodeText.Remove(nodeText.LastIndexOf(";"), 1)));

                                    }
                                    break;
                                default:
                                    break;
                            }//switch(type)
                            break;
                        default:
                            break;
                    }//switch
                }//while
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                textReader.Close();
            }
        }
        /// <summary>
        /// Depth-one elements become new TestItem objects appended to listTestItem, and each
        /// depth-two element becomes a step of the last item in the list. The list is not cleared
        /// first.
        /// </summary>
        public void LoadXmlFileInTestItem(List<TestItem> listTestItem, string filename)
        {
            XmlTextReader textReader = null;
            try
            {
                textReader = new XmlTextReader(filename);
                textReader.XmlResolver = null;
                while (textReader.Read())
                {
                    NodeType type = (NodeType)textReader.Depth;
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (type)
                            {
                                case NodeType.DeviceName:
                                    break;
                                case NodeType.TestItem:
                                    textReader.MoveToContent();
                                    int count = textReader.AttributeCount;
                                    // The first attribute supplies the '#'-separated names and the
                                    // second the descriptions. An element with fewer than two
                                    // attributes makes the indexing throw.
                                    string[] nameAndDescription = new string[count];
                                    for (int i = 0; i < count; i++)
                                    {
                                        textReader.MoveToAttribute(i);
                                        nameAndDescription[i] = textReader.Value;
                                    }
                                    listTestItem.Add(new TestItem(nameAndDescription[0], nameAndDescription[1]));
                                    break;
                                case NodeType.SubTestItem:
                                    textReader.MoveToContent();
                                    int nAttribute = textReader.AttributeCount;
                                    string[] nAttrbValue = new string[nAttribute];
                                    // Each expected attribute is looked up by name, so attribute
                                    // order in the file does not matter. A missing attribute is
                                    // set to null, which clears the value left over from the
                                    // previous step.
                                    for (int i = 0; i < dictsubItemsAttrs.Count; i++)
                                    {
                                        string SubAttrbName = SubTestItem.ArrSubItemAttrName[i];
                                        if (textReader.MoveToAttribute(SubAttrbName))
                                        {
                                            dictsubItemsAttrs[SubAttrbName] = textReader.Value;
                                        }
                                        else
                                            dictsubItemsAttrs[SubAttrbName] = null;
                                    }

                                    // Last() throws if a step element comes before any test item.
                                    listTestItem.Last().AddSubTestItem(new SubTestItem(dictsubItemsAttrs));
                                    break;
                                default:
                                    break;
                            }//switch(type)
                            break;
                        default:
                            break;
                    }//switch
                }//while
            }
            catch
            {
                throw;
            }
            finally
            {
                if (textReader != null) textReader.Close();
            }
        }
        /// <summary>
        /// Writes one product/version pair per row under a single root element, with a comment
        /// naming the product before each pair. Column 0 is the product and column 1 the version;
        /// both are cast to string, so a DBNull cell throws.
        /// </summary>
        public void SerializeDataGridView(DataTable dataTable, string fileName)
        {
            // UTF-8 keeps product names and versions in any language.
            XmlTextWriter textWriter = new XmlTextWriter(fileName, Encoding.UTF8);
            try
            {
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("Ralnovex");
                textWriter.WriteString("\r\n");
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    textWriter.WriteString("\r\n");
                    textWriter.WriteComment("==========" + (string)dataTable.Rows[i][0] + "=========");
                    textWriter.WriteString("\r\n");
                    textWriter.WriteElementString("product", (string)dataTable.Rows[i][0]);
                    textWriter.WriteString("\r\n");
                    textWriter.WriteElementString("version", (string)dataTable.Rows[i][1]);
                }
                textWriter.WriteString("\r\n");
                textWriter.WriteEndElement();
            }
            finally
            {
                textWriter.Close();
            }

        }

        /// <summary>
        /// Adds a row for each depth-one product element that has a following version sibling,
        /// after whatever rows the table already holds. The table must have the two named columns
        /// used below, or the indexer throws.
        /// </summary>
        public void DeserializeDataGridView(DataTable dataTable, string fileName)
        {
            XmlTextReader textReader = null;
            try
            {
                textReader = new XmlTextReader(fileName);
                textReader.XmlResolver = null;
                DataRow row = null;
                while (textReader.Read())
                {
                    if (1 == textReader.Depth)
                    {
                        // A new row is made for every depth-one node, but only a complete pair is
                        // added, so a product without a version leaves nothing in the table.
                        row = dataTable.NewRow();
                        if ("product" == textReader.LocalName)
                        {
                            row["产品名称"] = textReader.ReadElementString();
                            // ReadElementString leaves the reader after the product end tag, so
                            // ReadToNextSibling searches forward from there for the version
                            // element.
                            if (textReader.ReadToNextSibling("version"))
                            {
                                row["软件版本"] = textReader.ReadElementString();
                                dataTable.Rows.Add(row);
                            }
                        }
                    }
                }
            }
            finally
            {
                textReader.Close();
            }
        }

        /// <summary>
        /// Clears dict, then fills it with product name to version from the same file format. When
        /// a product name repeats, the first version read is kept.
        /// </summary>
        public void DeserializeDictionary(Dictionary<string, string> dict, string fileName)
        {
            dict.Clear();
            XmlTextReader textReader = null;
            try
            {
                textReader = new XmlTextReader(fileName);
                textReader.XmlResolver = null;
                while (textReader.Read())
                {
                    if (1 == textReader.Depth)
                    {
                        if ("product" == textReader.LocalName)
                        {
                            string productName = textReader.ReadElementString();
                            if (textReader.ReadToNextSibling("version"))
                            {
                                string version = textReader.ReadElementString();
                                if (!dict.ContainsKey(productName))
                                    dict.Add(productName, version);
                            }
                        }
                    }
                }
            }
            finally
            {
                textReader.Close();
            }
        }
        /// <summary>
        /// Appends one line of UTF-16 text to the log file, creating the file when it is absent. A
        /// read-only file shows an error box and returns with nothing written.
        /// </summary>
        public void SaveLogDataToTxt(string text, string strTxtFilePath)
        {
            FileStream fs;
            if (!File.Exists(strTxtFilePath))
            {
                fs = new FileStream(strTxtFilePath, FileMode.CreateNew, FileAccess.Write);
            }
            else
            {
                FileInfo f = new FileInfo(strTxtFilePath);
                if (!f.IsReadOnly)
                {
                    fs = new FileStream(strTxtFilePath, FileMode.Append, FileAccess.Write);
                }
                else
                {
                    fs = null;
                    MessageBox.Show("写入文件时错误", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            StreamWriter sw = new StreamWriter(fs, Encoding.Unicode);
            sw.WriteLine(text);
            sw.Close();
            fs.Close();
        }
    }//class
}
