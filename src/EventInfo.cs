/*
 * Plain data types for one polled event: where its bits live, which bit it uses, and the state and
 * heat-alarm level last written to the log.
 */
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag
{
    public class EventInfo
    {
        public int Id { get; set; }

        public int Register { get; set; }

        public int ValidRegister { get; set; }

        public int Mask { get; set; }

        public EventState LastLoggedState { get; set; }

        public HeatAlarmLevel LastLoggedHeatAlarmLevel { get; set; }

        public string CauseH { get; set; }

        public string CauseValue { get; set; }

        public string EffectH { get; set; }

        public ushort NumberRegisters { get; set; }
    }

    /// <summary>
    /// The numeric values of Active and Inactive are cast to uint and used as both event number and
    /// effect in log records.
    /// </summary>
    public enum EventState
    {
        None = 0,
        Active = 22,
        Inactive = 38
    }

    public enum HeatAlarmLevel
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
