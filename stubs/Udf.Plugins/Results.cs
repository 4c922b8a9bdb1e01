// Stand-in for the data-acquisition host's plug-in SDK: the results between the host and a
// plug-in, holding what is handed in.
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System;
    using System.Collections.ObjectModel;

    public class ResultToPlugin
    {
        public ResultToPlugin(CompletionStatus status)
        {
            this.Status = status;
        }

        public CompletionStatus Status { get; }

        public bool IsOkay
        {
            get { return this.Status == CompletionStatus.Okay; }
        }
    }

    public class ResultToPluginRegisters : ResultToPlugin
    {
        public ResultToPluginRegisters(short[] value)
            : base(CompletionStatus.Okay)
        {
            this.Value = value;
        }

        public short[] Value { get; }
    }

    public class ResultToPluginStrings : ResultToPlugin
    {
        public ResultToPluginStrings(string[] value)
            : base(CompletionStatus.Okay)
        {
            this.Value = value;
        }

        public string[] Value { get; }
    }

    public class ResultToPluginNativeValues : ResultToPlugin
    {
        public ResultToPluginNativeValues(ReadOnlyCollection<object> rawValue)
            : base(CompletionStatus.Okay)
        {
            this.RawValue = rawValue;
        }

        public ReadOnlyCollection<object> RawValue { get; }
    }

    public abstract class ResultFromPlugin
    {
        protected ResultFromPlugin(CompletionStatus status)
        {
            this.Status = status;
        }

        public CompletionStatus Status { get; }
    }

    public class ResultFromPluginJustStatus : ResultFromPlugin
    {
        public ResultFromPluginJustStatus(CompletionStatus status)
            : base(status)
        {
        }
    }

    public class ResultFromPluginBoolean : ResultFromPlugin
    {
        public ResultFromPluginBoolean(CompletionStatus status, bool value)
            : base(status)
        {
            this.Value = value;
        }

        public bool Value { get; }
    }

    public class ResultFromPluginLogPoll : ResultFromPlugin
    {
        public ResultFromPluginLogPoll(object cookie, int remaining, ResultFromPluginRecord[] records)
            : base(CompletionStatus.Okay)
        {
            this.Cookie = cookie;
            this.Remaining = remaining;
            this.Records = records;
        }

        public object Cookie { get; }

        public int Remaining { get; }

        public ResultFromPluginRecord[] Records { get; }
    }

    public abstract class ResultFromPluginRecord
    {
    }

    public class LogRecordEvent : ResultFromPluginRecord
    {
        public LogRecordEvent(Timestamp deviceTime, int causeId, int instigator, uint eventNumber, uint effect, byte priority,
            string reasonId, string causeH, string causeValue, string effectH, string effectValue)
        {
            this.DeviceTime = deviceTime;
            this.CauseId = causeId;
            this.Instigator = instigator;
            this.EventNumber = eventNumber;
            this.Effect = effect;
            this.Priority = priority;
            this.ReasonId = reasonId;
            this.CauseH = causeH;
            this.CauseValue = causeValue;
            this.EffectH = effectH;
            this.EffectValue = effectValue;
        }

        public Timestamp DeviceTime { get; }

        public int CauseId { get; }

        public int Instigator { get; }

        public uint EventNumber { get; }

        public uint Effect { get; }

        public byte Priority { get; }

        public string ReasonId { get; }

        public string CauseH { get; }

        public string CauseValue { get; }

        public string EffectH { get; }

        public string EffectValue { get; }
    }

    public class TimesyncInfo
    {
    }

    public class Timestamp
    {
        public Timestamp(TimesyncInfo device, DateTime calendar)
        {
            this.Device = device;
            this.Calendar = calendar;
        }

        public TimesyncInfo Device { get; }

        public DateTime Calendar { get; }
    }
}
