/*
 * Drives the heat-tag plug-in through HeatAlarmUnit: each test builds a unit, changes registers or
 * native values, then reads a HeatAlarm tag or polls the Event Log tag through the device's cached
 * processors. NewUnit is the common starting point, with its event registers at 0 and 31145 at 1,
 * and each test's expectation follows from the registers it changes from there. Poll and Describe
 * turn the records into "CauseId EventNumber Priority EffectValue" strings and compare them in the
 * order the plug-in returns them. The unit's Storage outlives a replaced Device, which the restart
 * test relies on.
 */
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag.Tests
{
    using System;
    using System.Linq;
    using MELSALIO.DataAcquisition.Udf.Plugins;
    using Xunit;

    public class HeatTagTests
    {
        /// <summary>
        /// A unit with event logging on, a signal, and every event register read by the plug-in at
        /// 0 (so no valid bit is set).
        /// </summary>
        private static HeatAlarmUnit NewUnit(int deviceId = 1)
        {
            var unit = new HeatAlarmUnit(new FactoryHeatTag().GetNewDeviceObject(deviceId));
            unit.NativeValues["162529537"] = true;
            foreach (var address in new[] { 31144, 31145, 3297, 3298, 3299, 3300, 3321, 3322 })
            {
                unit.Registers[address] = 0;
            }

            // Set after the loop so that 31145 starts at 1; tests set it to 0 to get a Loss
            // record.
            unit.Registers[31145] = 1;
            return unit;
        }

        private static ResultFromPlugin Read(HeatAlarmUnit unit, string tag)
        {
            return unit.Device.GetTagProcessor(tag).ReadValue(unit);
        }

        private static LogRecordEvent[] Poll(HeatAlarmUnit unit)
        {
            // Always polls for at most 100 entries with download on; the cast throws if the result
            // carries only a status, so the failure test calls PollLog directly.
            var result = (ResultFromPluginLogPoll)unit.Device.GetTagProcessor("Event Log").PollLog(unit, 100, true);
            return result.Records.Cast<LogRecordEvent>().ToArray();
        }

        private static string[] Describe(LogRecordEvent[] records)
        {
            // For example, "33000100 22 64 Active" is the cause id, event number, priority and
            // effect value.
            return records.Select(r => string.Format("{0} {1} {2} {3}", r.CauseId, r.EventNumber, r.Priority, r.EffectValue)).ToArray();
        }

        [Fact]
        public void Job1_EachDeviceIdGetsItsOwnDeviceAndEventState()
        {
            var first = NewUnit(1);
            var second = NewUnit(2);
            Assert.IsType<DeviceHeatTag>(first.Device);
            Assert.NotSame(first.Device, second.Device);

            // Each unit's first poll then gives exactly one record, its own signal loss.
            first.Registers[31145] = 0;
            second.Registers[31145] = 0;
            Assert.Single(Poll(first));
            Assert.Single(Poll(second));
        }

        [Fact]
        public void Job2_EachTagKeepsOneProcessorOfItsKind()
        {
            var device = new FactoryHeatTag().GetNewDeviceObject(1);
            var eventLog = device.GetTagProcessor("Event Log");
            Assert.IsType<TagProcessorEventLog>(eventLog);
            // The Device caches processors by tag, so the second call returns the same instance.
            Assert.Same(eventLog, device.GetTagProcessor("Event Log"));
            Assert.IsType<TagProcessorHeatAlarmDisplay>(device.GetTagProcessor("HeatAlarm_1"));
        }

        [Theory]
        [InlineData("event log 2", typeof(TagProcessorEventLog))]
        [InlineData("HEATALARM_3", typeof(TagProcessorHeatAlarmDisplay))]
        [InlineData("Temperature", null)]
        public void Dispatch_IsByCaseInsensitivePrefix_AndOtherTagsAreNotHandled(string tag, Type expected)
        {
            // The ?. operator turns the null processor of an unhandled tag into a null type, which
            // matches the null case.
            Assert.Equal(expected, new FactoryHeatTag().GetNewDeviceObject(1).GetTagProcessor(tag)?.GetType());
        }

        [Fact]
        public void Job3_ReadsWhetherTheAlarmTypeLiesInTheTagsRange()
        {
            var unit = NewUnit();
            unit.Registers[3321] = 99;
            var result = (ResultFromPluginBoolean)Read(unit, "HeatAlarm_8");
            Assert.Equal(CompletionStatus.Okay, result.Status);
            Assert.True(result.Value);
        }

        /// <summary>
        /// The cases sit on either side of a bound: 98 is inside HeatAlarm_7 and 99 is outside,
        /// while 0 is inside HeatAlarm_0 and 1 is outside.
        /// </summary>
        [Theory]
        [InlineData(20, "HeatAlarm_4", true)]
        [InlineData(98, "HeatAlarm_7", true)]
        [InlineData(99, "HeatAlarm_7", false)]
        [InlineData(0, "HeatAlarm_0", true)]
        [InlineData(1, "HeatAlarm_0", false)]
        [InlineData(99, "HeatAlarm_11", false)]
        public void DisplayRange_HoldsInsideAndOnItsEdgesOnly(short value, string tag, bool expected)
        {
            var unit = NewUnit();
            unit.Registers[3321] = value;
            Assert.Equal(expected, ((ResultFromPluginBoolean)Read(unit, tag)).Value);
        }

        [Fact]
        public void DisplayRead_AnswersTheStatusOfAFailedRead()
        {
            var unit = NewUnit();
            // Without register 3321 the Modbus read answers IllegalAddress, and the tag read
            // passes that status on.
            unit.Registers.Remove(3321);
            Assert.Equal(CompletionStatus.IllegalAddress, Read(unit, "HeatAlarm_1").Status);
        }

        [Fact]
        public void Job4_ANewDeviceObjectRestoresStatesAndLevel_SoNothingIsLoggedTwice()
        {
            var unit = NewUnit();
            // With two bits set in both 3297 and 3299 and 3322 at 3, the first poll gives two
            // records.
            unit.Registers[3297] = unit.Registers[3299] = 256 | 1024;
            unit.Registers[3322] = 3;
            Assert.Equal(2, Poll(unit).Length);

            // The new device object works on the same unit and Storage; after
            // InitializeLogConfiguration, the unchanged registers log nothing.
            unit.Device = new FactoryHeatTag().GetNewDeviceObject(1);
            Assert.Equal(CompletionStatus.Okay, unit.Device.GetTagProcessor("Event Log").InitializeLogConfiguration(unit).Status);
            Assert.Empty(Poll(unit));

            // Changing 3322 from 3 to 2 closes the 33000100 event at priority 200 and opens it
            // again at 128.
            unit.Registers[3322] = 2;
            Assert.Equal(new[] { "33000100 38 200 Inactive", "33000100 22 128 Active" }, Describe(Poll(unit)));
        }

        [Fact]
        public void Job5_PollLogsEachTransitionOnceAndStoresTheStates()
        {
            var unit = NewUnit();
            unit.Registers[31145] = 0;
            unit.Registers[3297] = unit.Registers[3299] = 1024 | 2048;
            // Event number 22 marks a state beginning and 38 marks its end; the Loss record from a
            // cleared 31145 comes ahead of the bit events.
            Assert.Equal(new[] { "31146001 22 0 Loss", "33000400 22 0 Active", "33000800 22 0 Active" }, Describe(Poll(unit)));
            // A second poll with nothing changed logs nothing.
            Assert.Empty(Poll(unit));
            Assert.Equal("Active", unit.Storage["33000800"]);

            unit.Registers[31145] = 1;
            unit.Registers[3299] = 0;
            // Setting 31145 back to 1 and clearing 3299 ends all three: 31145 gives OK and the bit
            // events go Inactive.
            Assert.Equal(new[] { "31146001 38 0 OK", "33000400 38 0 Inactive", "33000800 38 0 Inactive" }, Describe(Poll(unit)));
            Assert.Equal("Inactive", unit.Storage["31146001"]);
        }

        /// <summary>
        /// The string "true" counts as off, like a missing value or false; NewUnit stores a bool
        /// true instead.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData(false)]
        [InlineData("true")]
        public void PollLog_WithLoggingOff_LogsAndStoresNothing(object enabled)
        {
            var unit = NewUnit();
            unit.NativeValues.Remove("162529537");
            if (enabled != null)
            {
                unit.NativeValues["162529537"] = enabled;
            }

            unit.Registers[31145] = 0;
            Assert.Empty(Poll(unit));
            Assert.Empty(unit.Storage);
        }

        [Fact]
        public void PollLog_LeavesAnEventWithAClearValidBitAlone_ButNotSignalLoss()
        {
            var unit = NewUnit();
            unit.Registers[31144] = 0;
            unit.Registers[31145] = 0;
            // 3299 has bits set while 3297 stays 0, so no bit event is logged; the Loss record
            // still comes, with 31144 also at 0.
            unit.Registers[3299] = 256 | 1024;
            Assert.Equal(new[] { "31146001 22 0 Loss" }, Describe(Poll(unit)));
        }

        [Fact]
        public void PollLog_OnALevelChangeWhileActive_ClosesTheOldLevelThenOpensTheNew_AndWhileInactiveLogsNothing()
        {
            var unit = NewUnit();
            unit.Registers[3297] = unit.Registers[3299] = 256;
            // The value in 3321 becomes the cause value text checked below, and 3322 at 1 gives
            // priority 64.
            unit.Registers[3321] = 12;
            unit.Registers[3322] = 1;
            var records = Poll(unit);
            Assert.Equal(new[] { "33000100 22 64 Active" }, Describe(records));
            Assert.Equal("Heat Alarm Type: 12", records[0].CauseValue);

            // While the event is active, raising 3322 to 3 ends the priority-64 record and opens
            // one at 200; Storage key 3300 then holds "High".
            unit.Registers[3322] = 3;
            Assert.Equal(new[] { "33000100 38 64 Inactive", "33000100 22 200 Active" }, Describe(Poll(unit)));
            Assert.Equal("High", unit.Storage["3300"]);

            unit.Registers[3299] = 0;
            Assert.Equal(new[] { "33000100 38 200 Inactive" }, Describe(Poll(unit)));
            // Once the event is inactive, a level change logs nothing.
            unit.Registers[3322] = 2;
            Assert.Empty(Poll(unit));
        }

        [Theory]
        [InlineData(3321)]
        [InlineData(3322)]
        public void PollLog_AnswersTheStatusOfAFailedAlarmRead(int address)
        {
            var unit = NewUnit();
            unit.Registers[3297] = unit.Registers[3299] = 256;
            // Removing either register makes PollLog answer IllegalAddress instead of a log poll
            // result.
            unit.Registers.Remove(address);
            Assert.Equal(CompletionStatus.IllegalAddress, unit.Device.GetTagProcessor("Event Log").PollLog(unit, 100, true).Status);
        }
    }
}
