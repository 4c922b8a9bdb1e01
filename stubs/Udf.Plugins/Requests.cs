// Stand-in for the data-acquisition host's plug-in SDK: the requests that a plug-in sends to its
// device.
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public abstract class RequestFromPlugin
    {
    }

    public class RequestFromPluginModbusRead : RequestFromPlugin
    {
        public RequestFromPluginModbusRead(ushort address, ushort count)
        {
            this.Address = address;
            this.Count = count;
        }

        public ushort Address { get; }

        public ushort Count { get; }
    }

    public class RequestFromPluginNativeRead : RequestFromPlugin
    {
        public RequestFromPluginNativeRead(string id)
        {
            this.Id = id;
        }

        public string Id { get; }
    }

    public class RequestFromPluginInfoQuery : RequestFromPlugin
    {
        public RequestFromPluginInfoQuery(params string[] queries)
        {
            this.Queries = queries;
        }

        public string[] Queries { get; }
    }
}
