/*
 * Answers whether the device's current heat-alarm type value falls in the range assigned to this
 * processor's tag. ReadValue reads register 3321, the same address the event log reads for the
 * type, fills the shared range table on DeviceHeatTag if it is empty, and returns a boolean
 * result.
 */
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag
{
    using System.Collections.Generic;
    using MELSALIO.DataAcquisition.Udf.Plugins;
    using System.Diagnostics.CodeAnalysis;

    public class TagProcessorHeatAlarmDisplay : TagProcessor
    {
        #region const
        private const ushort HeatAlarmTypeRegister = 3321;
        #endregion

        #region constructor
        public TagProcessorHeatAlarmDisplay(string tag): base(tag)
        {}
        #endregion
        
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            RequestFromPluginModbusRead request = new RequestFromPluginModbusRead(HeatAlarmTypeRegister, 1);
            ResultToPlugin result = device.Send(request);
            // A read failure is passed back as its status, with no boolean.
            if (!result.IsOkay)
            {
                return new ResultFromPluginJustStatus(result.Status);
            }
            uint heatAlarmValue = ModbusUtilities.GetUInt16(((ResultToPluginRegisters)result).Value, 0);

            var infoDevice = device.Device as DeviceHeatTag;
            if (infoDevice.HeatTypeLevelInfo == null || infoDevice.HeatTypeLevelInfo.Count == 0)
            {
                infoDevice.HeatTypeLevelInfo = GetAllHeatAlarmType();
            }

            bool retVal = false;
            foreach (var heatTypeLevelInfo in infoDevice.HeatTypeLevelInfo)
            {
                // The tag comparison is exact and case-sensitive, unlike the case-insensitive
                // prefix used to create the processor, so a tag such as "heatalarm_1", or one
                // missing from the table, gives false. Bounds are inclusive: value 42 is true for
                // HeatAlarm_5 (42–67) and false for HeatAlarm_4 (16–41).
                if (Tag == heatTypeLevelInfo.Tag && heatAlarmValue >= heatTypeLevelInfo.MinRange && heatAlarmValue <= heatTypeLevelInfo.MaxRange)
                {
                    retVal = true;
                    break;
                }
            }
            return new ResultFromPluginBoolean(CompletionStatus.Okay, retVal);
        }

        /// <summary>
        /// The ranges cover 0 to 190 with no gaps or overlaps, so each value in that span maps to
        /// exactly one tag, and values above 190 match none. HeatAlarm_0 comes last and matches
        /// only 0.
        /// </summary>
        public static IList<HeatTypeLevelInfo> GetAllHeatAlarmType()
        {
            var heatTypeLevelInfo = new List<HeatTypeLevelInfo>();
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_1", MinRange = 1, MaxRange = 5 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_2", MinRange = 6, MaxRange = 10 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_3", MinRange = 11, MaxRange = 15 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_4", MinRange = 16, MaxRange = 41 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_5", MinRange = 42, MaxRange = 67 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_6", MinRange = 68, MaxRange = 93 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_7", MinRange = 94, MaxRange = 98 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_8", MinRange = 99, MaxRange = 99 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_9", MinRange = 100, MaxRange = 145 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_10", MinRange = 146, MaxRange = 190 });
            heatTypeLevelInfo.Add(new HeatTypeLevelInfo() { Tag = "HeatAlarm_0", MinRange = 0, MaxRange = 0 });
            return heatTypeLevelInfo;
        }
    }

    /// <summary>
    /// One tag's MinRange–MaxRange window, with both ends included.
    /// </summary>
    public class HeatTypeLevelInfo
    {
        public string Tag { get; set; }

        public int MinRange { get; set; }

        public int MaxRange { get; set; }
    }
}
