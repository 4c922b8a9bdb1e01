// Stand-in for the host's connection to one heat-alarm unit, which is a device and not available
// here: Modbus holding registers by the address read, native values by id, and the host's storage
// for info queries. What was never set answers a failure, as a Modbus unit answers an illegal address.
namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class HeatAlarmUnit : IDevice
    {
        private const string GetQuery = "GET Storage.";
        private const string PutQuery = "PUT Storage.";

        public HeatAlarmUnit(Device device)
        {
            this.Device = device;
            this.Registers = new Dictionary<int, short>();
            this.NativeValues = new Dictionary<string, object>();
            this.Storage = new Dictionary<string, string>();
        }

        /// <summary>
        /// The plug-in's device object; a host restart sets a new one on the same unit and storage.
        /// </summary>
        public Device Device { get; set; }

        public IDictionary<int, short> Registers { get; }

        public IDictionary<string, object> NativeValues { get; }

        public IDictionary<string, string> Storage { get; }

        public ResultToPlugin Send(RequestFromPlugin request)
        {
            var modbusRead = request as RequestFromPluginModbusRead;
            if (modbusRead != null)
            {
                var values = new short[modbusRead.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    if (!this.Registers.TryGetValue(modbusRead.Address + i, out values[i]))
                    {
                        return new ResultToPlugin(CompletionStatus.IllegalAddress);
                    }
                }

                return new ResultToPluginRegisters(values);
            }

            var nativeRead = request as RequestFromPluginNativeRead;
            if (nativeRead != null)
            {
                object value;
                if (!this.NativeValues.TryGetValue(nativeRead.Id, out value))
                {
                    return new ResultToPlugin(CompletionStatus.IllegalAddress);
                }

                return new ResultToPluginNativeValues(new ReadOnlyCollection<object>(new[] { value }));
            }

            var queries = ((RequestFromPluginInfoQuery)request).Queries;
            var answers = new string[queries.Length];
            for (int i = 0; i < queries.Length; i++)
            {
                if (queries[i].StartsWith(PutQuery, StringComparison.Ordinal) && queries[i].Contains('='))
                {
                    var keyValue = queries[i].Substring(PutQuery.Length).Split('=', 2);
                    this.Storage[keyValue[0]] = answers[i] = keyValue[1];
                }
                else if (!queries[i].StartsWith(GetQuery, StringComparison.Ordinal) ||
                         !this.Storage.TryGetValue(queries[i].Substring(GetQuery.Length), out answers[i]))
                {
                    return new ResultToPlugin(CompletionStatus.IllegalAddress);
                }
            }

            return new ResultToPluginStrings(answers);
        }

        public ResultToPlugin[] Send(RequestFromPlugin[] requests)
        {
            return Array.ConvertAll(requests, this.Send);
        }
    }
}
