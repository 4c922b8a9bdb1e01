/*
 * Per-device state for a heat-tag device: it holds the event table used by the event-log processor
 * and the heat-alarm range table used by the display processor, and it picks which processor
 * handles a tag. Both lists start empty and are filled by the processors on first use, so every
 * processor created for the same device shares one copy.
 */
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag
{
    using MELSALIO.DataAcquisition.Udf.Plugins;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public class DeviceHeatTag : Device
    {
        private IList<EventInfo> eventInfo;
        private IList<HeatTypeLevelInfo> heatTypeLevelInfo;

        public DeviceHeatTag(int deviceId)
            : base(deviceId)
        {
            // Empty rather than null lists; the processors treat empty and null alike and refill
            // them from their built-in tables.
            this.EventInfo = new List<EventInfo>();
            this.HeatTypeLevelInfo = new List<HeatTypeLevelInfo>();
        }

        internal IList<EventInfo> EventInfo
        {
            get
            {
                return this.eventInfo;
            }
            set
            {
                this.eventInfo = value;
            }
        }

        internal IList<HeatTypeLevelInfo> HeatTypeLevelInfo
        {
            get
            {
                return this.heatTypeLevelInfo;
            }
            set
            {
                this.heatTypeLevelInfo = value;
            }
        }

        public override void InitializeBatch()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override TagProcessor GetNewTagProcessor(string tag)
        {
            // Matching is a case-insensitive prefix test, and "Event Log" is checked first; any
            // other tag yields null.
            if (tag.StartsWith("Event Log", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TagProcessorEventLog(tag);
            }
            else if (tag.StartsWith("HeatAlarm_", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TagProcessorHeatAlarmDisplay(tag);
            }

            return null;
        }
    }
}
