/*
 * Carries one battery event's severity level, source, module, name and description to subscribers,
 * stamped when it is created.
 */
using System;
using EquipmentTest.Utilities;

namespace Ralnovex.Battery
{
    public class BatteryEventArgs:EventArgs
    {
        public EventSource EventSource;
        public int Level;
        public string ModuleIndex;
        public string strEventName;
        public string EventDescrib;
        public DateTime dt;

        public BatteryEventArgs(int level, EventSource eSource, string ModuleIndex, string eventName, string eDescrib)
        {
            this.Level = level;
            this.ModuleIndex = ModuleIndex;
            this.EventSource = eSource;
            this.strEventName = eventName;
            this.EventDescrib = eDescrib;
            // Local time, not UTC, so timestamps follow the machine's time zone.
            this.dt = DateTime.Now;
        }
    }
}
