// Example host: does the host's part for one device of the plug-in over the stand-in heat-alarm
// unit in stubs/, with commands read from standard input, one a line.
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag.Example
{
    using System;
    using System.Collections.Generic;
    using MELSALIO.DataAcquisition.Udf.Plugins;

    /// <summary>
    /// Reads commands until standard input ends and runs each one against a single HeatAlarmUnit,
    /// printing one line per command and one extra line per polled record.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The same id serves the first device object and every restart, so a restart swaps the
        /// device object without changing its id.
        /// </summary>
        private const int DeviceId = 1;

        public static void Main()
        {
            var factory = new FactoryHeatTag();
            // The unit keeps the registers, native values and storage, and a restart replaces only
            // its Device, so what the plug-in stored survives a restart.
            var unit = new HeatAlarmUnit(factory.GetNewDeviceObject(DeviceId));
            // Holds processors whose log configuration has run; HashSet.Add is true only the first
            // time, so each processor instance is configured once, before its first poll.
            var configuredLogs = new HashSet<TagProcessor>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits off the command word, then splits the rest into two parts: "set 3321 12"
                // gives words [set, 3321 12] and values [3321, 12], while a blank line leaves
                // words[0] empty and falls to usage.
                var words = line.Trim().Split(' ', 2);
                var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
                var values = argument.Split(' ', 2);
                int address;
                short value;
                // Both numbers must parse, so "set 3321 40000" is outside the short range and
                // prints usage.
                if (words[0] == "set" && values.Length == 2 && int.TryParse(values[0], out address) && short.TryParse(values[1], out value))
                {
                    unit.Registers[address] = value;
                }
                else if (words[0] == "native" && values.Length == 2)
                {
                    bool flag;
                    // bool.TryParse ignores case, so "True" is stored as a bool, while any other
                    // text, such as "on", is stored as that string.
                    unit.NativeValues[values[0]] = bool.TryParse(values[1], out flag) ? flag : (object)values[1];
                }
                else if (words[0] == "restart")
                {
                    unit.Device = factory.GetNewDeviceObject(DeviceId);
                }
                else if ((words[0] == "read" || words[0] == "poll") && argument.Length > 0)
                {
                    var processor = unit.Device.GetTagProcessor(argument);
                    if (processor == null)
                    {
                        Console.WriteLine("{0}: not handled", argument);
                        continue;
                    }

                    unit.Device.InitializeBatch();
                    if (words[0] == "read")
                    {
                        var result = processor.ReadValue(unit);
                        var boolean = result as ResultFromPluginBoolean;
                        // Only a boolean result prints a value; any other result prints its status
                        // alone.
                        Console.WriteLine("{0}: {1} {2}", argument, result.Status, boolean != null ? boolean.Value.ToString() : string.Empty);
                        continue;
                    }

                    if (configuredLogs.Add(processor))
                    {
                        processor.InitializeLogConfiguration(unit);
                    }

                    var poll = processor.PollLog(unit, 100, true);
                    var logPoll = poll as ResultFromPluginLogPoll;
                    // A result that is not a log poll, such as the status of a failed register
                    // read, prints only that status.
                    if (logPoll == null)
                    {
                        Console.WriteLine("{0}: {1}", argument, poll.Status);
                        continue;
                    }

                    Console.WriteLine("{0}: {1} record(s)", argument, logPoll.Records.Length);
                    foreach (LogRecordEvent record in logPoll.Records)
                    {
                        Console.WriteLine("  {0} event {1} priority {2} {3}={4} {5}={6}", record.CauseId, record.EventNumber,
                            record.Priority, record.CauseH, record.CauseValue, record.EffectH, record.EffectValue);
                    }
                }
                else
                {
                    Console.WriteLine("usage: set <address> <value> | native <id> <value> | read <tag> | poll <tag> | restart");
                }
            }
        }
    }
}
