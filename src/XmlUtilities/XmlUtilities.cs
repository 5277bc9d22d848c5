using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XmlUtilities
{
    /// <summary>
    /// Reads the attributes of the configuration files. LoadXmlFile keeps one document, and every
    /// other call reads from the document loaded last.
    /// </summary>
    public static class XmlUtilities
    {
        private static XmlDocument _xmlDocument = new XmlDocument();

        public static void LoadXmlFile(string filename)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(filename);
            _xmlDocument = document;
        }

        /// <summary>
        /// The attributes of every element of that name, merged into one dictionary; a later
        /// element overwrites an attribute of the same name.
        /// </summary>
        public static void GetNodesAttrInfos(string nodeName, ref Dictionary<string, string> attrDict)
        {
            foreach (XmlElement element in _xmlDocument.GetElementsByTagName(nodeName))
            {
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    attrDict[attribute.Name] = attribute.Value;
                }
            }
        }

        /// <summary>
        /// One dictionary of attributes for each child element of that name, under each element of
        /// the parent name, in document order.
        /// </summary>
        public static void GetNodesAttrInfos(string parentName, string childName, ref List<Dictionary<string, string>> attrList)
        {
            foreach (XmlElement parent in _xmlDocument.GetElementsByTagName(parentName))
            {
                foreach (XmlElement child in parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == childName))
                {
                    attrList.Add(child.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value));
                }
            }
        }

        /// <summary>
        /// The names of the elements at that depth, the root element being depth 0.
        /// </summary>
        public static void GetElementNodesName(int depth, ref List<string> names)
        {
            IEnumerable<XmlElement> level = new[] { _xmlDocument.DocumentElement };
            for (int i = 0; i < depth; i++)
            {
                level = level.SelectMany(e => e.ChildNodes.OfType<XmlElement>());
            }
            names.AddRange(level.Select(e => e.Name));
        }

        /// <summary>
        /// A key that is present gives its value, an empty one too, and true. A missing key gives
        /// false, or throws when maynull is false.
        /// </summary>
        public static bool CheckAttriVal(Dictionary<string, string> attrDict, string key, out string val, bool maynull)
        {
            if (attrDict.TryGetValue(key, out val))
            {
                return true;
            }
            if (!maynull)
            {
                throw new Exception("The attribute " + key + " is missing in the config file!");
            }
            return false;
        }
    }
}
