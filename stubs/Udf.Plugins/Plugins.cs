// Stand-in for the data-acquisition host's plug-in SDK, which is not available here: only the
// members that the plug-in calls, holding what is handed in.
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System.Collections.Generic;

    public enum CompletionStatus
    {
        Okay,
        NotSupported,
        IllegalAddress
    }

    public interface IDevice
    {
        Device Device { get; }

        ResultToPlugin Send(RequestFromPlugin request);

        ResultToPlugin[] Send(RequestFromPlugin[] requests);
    }

    public abstract class DeviceFactory
    {
        protected abstract int SupportedFrameworkVersion { get; }

        public abstract Device GetNewDeviceObject(int deviceId);
    }

    public abstract class Device
    {
        private readonly Dictionary<string, TagProcessor> tagProcessors = new Dictionary<string, TagProcessor>();

        protected Device(int deviceId)
        {
            this.DeviceId = deviceId;
        }

        public int DeviceId { get; }

        public abstract void InitializeBatch();

        /// <summary>
        /// The host's call for a tag's processor: made on the first call for a tag and kept, so each
        /// tag keeps one processor. Null means the device does not handle the tag.
        /// </summary>
        public TagProcessor GetTagProcessor(string tag)
        {
            TagProcessor tagProcessor;
            if (!this.tagProcessors.TryGetValue(tag, out tagProcessor))
            {
                tagProcessor = this.GetNewTagProcessor(tag);
                this.tagProcessors.Add(tag, tagProcessor);
            }

            return tagProcessor;
        }

        protected abstract TagProcessor GetNewTagProcessor(string tag);
    }

    public abstract class TagProcessor
    {
        protected TagProcessor(string tag)
        {
            this.Tag = tag;
        }

        public string Tag { get; }

        public virtual ResultFromPlugin ReadValue(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }

        public virtual ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }

        public virtual ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            return new ResultFromPluginJustStatus(CompletionStatus.NotSupported);
        }
    }

    public static class ModbusUtilities
    {
        public static ushort GetUInt16(short[] registers, int index)
        {
            return (ushort)registers[index];
        }
    }
}
