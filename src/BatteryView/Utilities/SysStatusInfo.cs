/*
 * Value type that bundles a SysStatusType id with a display colour, two name strings (chsName and
 * enName) and a bitmask, which the constructor starts at zero.
 */
using System.Drawing;

namespace BatteryView.Utilities
{
    public struct SysStatusInfo
    {
        public SysStatusType id;
        public Color color;
        public string chsName;
        public string enName;
        public int bitmask;

        public SysStatusInfo(SysStatusType id, Color color, string chsname, string enname)
        {
            this.id = id;
            this.color = color;
            chsName = chsname;
            enName = enname;
            // bitmask is not a constructor parameter, so any other value is assigned to this
            // public field after construction.
            bitmask = 0;
        }

        public static SysStatusInfo GetSysError(int bitwise)
        {
            return default(SysStatusInfo);
        }

        public static void Show(int errorcode)
        {
        }
    }
}
