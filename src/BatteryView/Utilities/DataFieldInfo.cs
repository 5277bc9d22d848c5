using System;
using System.Collections.Generic;
using System.Reflection;

namespace BatteryView.Utilities
{
    /// <summary>
    /// One configured data field: how it is found in a device reply, what it is called and the
    /// value read last.
    /// </summary>
    public class DataFieldInfo
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string ColName { get; set; }
        public string RegexStr { get; set; }
        public object Value { get; set; }
        public bool PartRgx { get; set; }
        public bool Appendix { get; set; }
        public bool IsMatched { get; set; }
        public DataType DataFieldType { get; set; }
        public bool WillShow { get; set; }
        public bool WillSave { get; set; }

        public DataFieldInfo()
        {
        }

        /// <summary>
        /// Each attribute sets the property of the same name; attributes with no such property
        /// are left out.
        /// </summary>
        public DataFieldInfo(Dictionary<string, string> attrDict)
        {
            foreach (KeyValuePair<string, string> attr in attrDict)
            {
                PropertyInfo property = typeof(DataFieldInfo).GetProperty(attr.Key);
                if (property == null)
                {
                    continue;
                }
                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(this, bool.Parse(attr.Value));
                }
                else if (property.PropertyType.IsEnum)
                {
                    property.SetValue(this, Enum.Parse(property.PropertyType, attr.Value, true));
                }
                else
                {
                    property.SetValue(this, attr.Value);
                }
            }
        }

        public DataFieldInfo Copy()
        {
            return (DataFieldInfo)MemberwiseClone();
        }
    }
}
