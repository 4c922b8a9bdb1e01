/*
 * Turns bit changes in Modbus registers into log events. Before the first poll the processor
 * restores each event's last logged state, and one event's heat-alarm level, from device storage.
 * Each PollLog then reads the registers when logging is enabled on the device, compares the masked
 * bit with the remembered state, and emits Active or Inactive records only on transitions or on a
 * heat-alarm level change. Changed states are written back with PUT queries after the loop, so a
 * later restore resumes from them. The event table lives on DeviceHeatTag and is shared by
 * processors of the same device, while the restore flag belongs to each processor instance.
 */
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag
{
    using MELSALIO.DataAcquisition.Udf.Plugins;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public sealed class TagProcessorEventLog : TagProcessor
    {
        #region const
        /// <summary>
        /// Absolute addresses passed unchanged to Modbus reads, unlike the table registers, which
        /// are decremented by one first.
        /// </summary>
        private const ushort HeatAlarmTypeRegister = 3321;
        private const ushort HeatLevelRegister = 3322;
        #endregion

        #region properties
        /// <summary>
        /// Set once persisted states are loaded; PollLog restores on its first call if
        /// InitializeLogConfiguration has not already done so.
        /// </summary>
        private bool IsCookieRetrieved { get; set; }
        #endregion

        #region constructor
        public TagProcessorEventLog(string tag)
            : base(tag)
        { }
        #endregion

        #region private static methods
        #region restore stored cookie and compare with current event status methods
        /// <summary>
        /// Loads the event table if the device has none, then queries Storage.{Id} for each event
        /// and parses the reply as an EventState name or number. A failed query or an unparsable
        /// reply leaves the state unchanged, which for a fresh table is None, so the next poll logs
        /// the current condition as a new activation. Only the heat-alarm event also restores its
        /// level, which is stored under its Register number (3300) rather than its Id.
        /// </summary>
        private ResultFromPlugin RestorePersistedStates(IDevice device)
        {
            var infoDevice = device.Device as DeviceHeatTag;
            if (infoDevice.EventInfo == null || infoDevice.EventInfo.Count == 0)
            {
                infoDevice.EventInfo = GetAllEventInfo();
            }

            foreach (var info in infoDevice.EventInfo)
            {
                var request = new RequestFromPluginInfoQuery(string.Format("GET Storage.{0}", info.Id));
                var response = device.Send(request);
                EventState parsed;
                if (response.IsOkay && Enum.TryParse(((ResultToPluginStrings)response).Value[0], out parsed))
                {
                    info.LastLoggedState = parsed;
                }

                if (info.Id == 33000100)
                {
                    request = new RequestFromPluginInfoQuery(string.Format("GET Storage.{0}", info.Register));
                    response = device.Send(request);
                    HeatAlarmLevel parsedLevel;
                    if (response.IsOkay && Enum.TryParse(((ResultToPluginStrings)response).Value[0], out parsedLevel))
                    {
                        info.LastLoggedHeatAlarmLevel = parsedLevel;
                    }
                }
            }
            // Marked retrieved whatever the individual queries returned, so PollLog does not read
            // storage again.
            IsCookieRetrieved = true;
            return new ResultFromPluginJustStatus(CompletionStatus.Okay);
        }

        /// <summary>
        /// Sends all changed states in one request, one "PUT Storage.{id}={state}" query per entry.
        /// The enum is formatted by name (for example "PUT Storage.33000400=Active"), which is the
        /// form Enum.TryParse in RestorePersistedStates reads back; nothing is sent for an empty
        /// dictionary.
        /// </summary>
        private static void PersistStates(IDevice device, Dictionary<int, EventState> statesToPersist)
        {
            if (statesToPersist.Count < 1)
            {
                return;
            }

            List<string> queries = new List<string>();
            foreach (var entry in statesToPersist)
            {
                queries.Add(string.Format("PUT Storage.{0}={1}", entry.Key, entry.Value));
            }

            RequestFromPluginInfoQuery request = new RequestFromPluginInfoQuery(queries.ToArray());
            device.Send(request);
        }

        /// <summary>
        /// Same query format as PersistStates, but for levels keyed by Register, e.g. "PUT
        /// Storage.3300=High".
        /// </summary>
        private static void PersistHeatAlarmLevel(IDevice device, Dictionary<int, HeatAlarmLevel> levelToPersist)
        {
            if (levelToPersist.Count < 1)
            {
                return;
            }

            List<string> queries = new List<string>();
            foreach (var entry in levelToPersist)
            {
                queries.Add(string.Format("PUT Storage.{0}={1}", entry.Key, entry.Value));
            }

            RequestFromPluginInfoQuery request = new RequestFromPluginInfoQuery(queries.ToArray());
            device.Send(request);
        }
        #endregion restore stored cookie and compare with current event status methods

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            // Restores persisted states before the first poll, so PollLog compares against the
            // last logged state instead of None.
            return RestorePersistedStates(device);
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "data")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Scope = "member",
                        Target =
                            "Tools.Builders.Builder.#.cctor()")
                            ]
        public override ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            List<LogRecordEvent> eventRecords = new List<LogRecordEvent>();

            // Maintain State
            // On the first poll restore stored states. Then every poll compare current state with stored state

            if (!IsCookieRetrieved)
            {
                // A non-Okay status ends this poll with no records.
                CompletionStatus status = this.RestorePersistedStates(device).Status;
                if (status != CompletionStatus.Okay)
                {
                    return new ResultFromPluginJustStatus(status);
                }
            }
            
            // When the device reports logging disabled, no registers are read, nothing is
            // persisted and an empty record list is returned.
            if (IsEventLoggingEnabled(device))
            {
                var allEvents = ((DeviceHeatTag)device.Device).EventInfo;
                // Only events whose state changed in this poll are collected; each Id appears at
                // most once because the table's Ids are distinct and each event is visited once.
                Dictionary<int, EventState> statesToPersist = new Dictionary<int, EventState>();
                Dictionary<int, HeatAlarmLevel> heatAlarmLevelToPersist = new Dictionary<int, HeatAlarmLevel>();

                foreach (var eventInfo in allEvents)
                {
                    // Table registers are one-based, and subtracting one gives the zero-based
                    // Modbus address; for example, Register 3300 is read at 3299. Both reads go
                    // out in a single Send.
                    RequestFromPluginModbusRead requestValidRegister = new RequestFromPluginModbusRead((ushort)(eventInfo.ValidRegister - 1), eventInfo.NumberRegisters);
                    RequestFromPluginModbusRead requestRegister = new RequestFromPluginModbusRead((ushort)(eventInfo.Register - 1), eventInfo.NumberRegisters);
                    ResultToPlugin[] responses = device.Send(new RequestFromPlugin[] { requestValidRegister, requestRegister });
                    // If either read fails, the event is skipped for this poll and its state stays
                    // unchanged.
                    if (responses[0].IsOkay && responses[1].IsOkay)
                    {
                        // The event's bit in the first word of the valid register must be set
                        // before the value counts; event 31146001 skips this check.
                        if ((((ResultToPluginRegisters)responses[0]).Value[0] & eventInfo.Mask) != 0 || eventInfo.Id == 31146001)
                        {
                            // Only the first word is used, even when two registers are read. Every
                            // mask in the table is a single bit, so val is either 0 or Mask.
                            var val = ((ResultToPluginRegisters)responses[1]).Value[0] & eventInfo.Mask;
                            // This event is inverted: a cleared bit logs an active "Loss", and the
                            // bit coming back logs an inactive "OK".
                            if (eventInfo.Id == 31146001)
                            {
                                if (val == 0)
                                {
                                    // Logs only on the edge, so a cleared bit seen again while
                                    // already Active adds nothing.
                                    if (eventInfo.LastLoggedState == EventState.None || eventInfo.LastLoggedState == EventState.Inactive)
                                    {
                                        eventInfo.CauseValue = "Loss";
                                        eventRecords.Add(GetActiveEventInfo(eventInfo, "Loss", 0));
                                        eventInfo.LastLoggedState = EventState.Active;
                                        statesToPersist.Add(eventInfo.Id, eventInfo.LastLoggedState);
                                        continue;
                                    }
                                }
                                else if (val == eventInfo.Mask && eventInfo.LastLoggedState == EventState.Active)
                                {
                                    eventInfo.CauseValue = "OK";
                                    eventRecords.Add(GetInactiveEventInfo(eventInfo, "OK", 0));
                                    eventInfo.LastLoggedState = EventState.Inactive;
                                    statesToPersist.Add(eventInfo.Id, eventInfo.LastLoggedState);
                                }
                            }
                            else if (eventInfo.Id == 33000400 || eventInfo.Id == 33000800)
                            {
                                if (val == eventInfo.Mask)
                                {
                                    if (eventInfo.LastLoggedState == EventState.None ||
                                        eventInfo.LastLoggedState == EventState.Inactive)
                                    {
                                        eventRecords.Add(GetActiveEventInfo(eventInfo, "Active", 0));
                                        eventInfo.LastLoggedState = EventState.Active;
                                        statesToPersist.Add(eventInfo.Id, eventInfo.LastLoggedState);
                                        continue;
                                    }
                                }
                                else if (val == 0 && eventInfo.LastLoggedState == EventState.Active)
                                {
                                    eventRecords.Add(GetInactiveEventInfo(eventInfo, "Inactive", 0));
                                    eventInfo.LastLoggedState = EventState.Inactive;
                                    statesToPersist.Add(eventInfo.Id, eventInfo.LastLoggedState);
                                }
                            }
                            else if (eventInfo.Id == 33000100)
                            {
                                // Heat-alarm event: its type and level come from two extra
                                // single-register reads, made only when its bit is valid.
                                var requestHeatAlarmType = new RequestFromPluginModbusRead(HeatAlarmTypeRegister,
                                    1);
                                ResultToPlugin resultHeatAlarmType = device.Send(requestHeatAlarmType);
                                if (!resultHeatAlarmType.IsOkay)
                                {
                                    // A failure here returns at once, so records built and states
                                    // collected earlier in this poll are neither returned nor
                                    // persisted.
                                    return new ResultFromPluginJustStatus(resultHeatAlarmType.Status);
                                }

                                short heatAlarmType =
                                    ((ResultToPluginRegisters) resultHeatAlarmType).Value[0];

                                var requestHeatTypeLevel = new RequestFromPluginModbusRead(HeatLevelRegister,
                                    1);
                                ResultToPlugin resultHeatTypeLevel = device.Send(requestHeatTypeLevel);
                                if (!resultHeatTypeLevel.IsOkay)
                                {
                                    return new ResultFromPluginJustStatus(resultHeatTypeLevel.Status);
                                }

                                short heatAlarmLevel = ((ResultToPluginRegisters) resultHeatTypeLevel).Value[0];

                                // The in-memory level is overwritten on every pass whether or not
                                // a record follows; it reaches storage only together with a state
                                // record.
                                var previousLevel = (int)eventInfo.LastLoggedHeatAlarmLevel;
                                eventInfo.LastLoggedHeatAlarmLevel = (HeatAlarmLevel) heatAlarmLevel;

                                // Priority maps level None/Low/Medium/High to 0/64/128/200. A
                                // level outside 0–3 matches no branch and keeps whatever priority
                                // was set before.
                                byte priority = 0;

                                // Fires on a new activation (bit set, previously None or Inactive)
                                // or, while already Active, on a change of level.
                                if (val == eventInfo.Mask &&
                                    (eventInfo.LastLoggedState == EventState.None ||
                                     eventInfo.LastLoggedState == EventState.Inactive)
                                    ||
                                    (val == eventInfo.Mask && eventInfo.LastLoggedState == EventState.Active &&
                                     previousLevel != heatAlarmLevel))
                                {
                                    // On a level change the old alarm is closed first with the
                                    // previous level's priority and then reopened below. Example:
                                    // moving from Active at Low (1) to High (3) gives Inactive at
                                    // 64, then Active at 200.
                                    if (eventInfo.LastLoggedState == EventState.Active && previousLevel != heatAlarmLevel)
                                    {
                                        if (previousLevel == (int) HeatAlarmLevel.None)
                                        {
                                            priority = 0;
                                        }
                                        else if (previousLevel == (int) HeatAlarmLevel.Low)
                                        {
                                            priority = 64;
                                        }
                                        else if (previousLevel == (int) HeatAlarmLevel.Medium)
                                        {
                                            priority = 128;
                                        }
                                        else if (previousLevel == (int) HeatAlarmLevel.High)
                                        {
                                            priority = 200;
                                        }

                                        // Cleared so the closing record carries no type text.
                                        eventInfo.CauseValue = "";
                                        eventRecords.Add(GetInactiveEventInfo(eventInfo, "Inactive", priority));
                                    }

                                    if (heatAlarmLevel == (int) HeatAlarmLevel.None)
                                    {
                                        priority = 0;
                                    }
                                    else if (heatAlarmLevel == (int) HeatAlarmLevel.Low)
                                    {
                                        priority = 64;
                                    }
                                    else if (heatAlarmLevel == (int) HeatAlarmLevel.Medium)
                                    {
                                        priority = 128;
                                    }
                                    else if (heatAlarmLevel == (int) HeatAlarmLevel.High)
                                    {
                                        priority = 200;
                                    }

                                    // The active record's cause value carries the raw type
                                    // register value, e.g. "Heat Alarm Type: 7".
                                    eventInfo.CauseValue = "Heat Alarm Type: " + heatAlarmType;
                                    eventRecords.Add(GetActiveEventInfo(eventInfo, "Active", priority));
                                    eventInfo.LastLoggedState = EventState.Active;
                                    statesToPersist.Add(eventInfo.Id, eventInfo.LastLoggedState);
                                    // The level is stored under Register (3300), which
                                    // RestorePersistedStates reads back for this event only.
                                    heatAlarmLevelToPersist.Add(eventInfo.Register, eventInfo.LastLoggedHeatAlarmLevel);
                                    continue;
                                }
                                else if (val == 0 && eventInfo.LastLoggedState == EventState.Active)
                                {
                                    // Deactivation takes its priority from the previous level,
                                    // while the level persisted below is the one just read.
                                    if (previousLevel == (int) HeatAlarmLevel.None)
                                    {
                                        priority = 0;
                                    }
                                    else if (previousLevel == (int) HeatAlarmLevel.Low)
                                    {
                                        priority = 64;
                                    }
                                    else if (previousLevel == (int) HeatAlarmLevel.Medium)
                                    {
                                        priority = 128;
                                    }
                                    else if (previousLevel == (int) HeatAlarmLevel.High)
                                    {
                                        priority = 200;
                                    }

                                    eventInfo.CauseValue = "";
                                    eventRecords.Add(GetInactiveEventInfo(eventInfo, "Inactive", priority));
                                    eventInfo.LastLoggedState = EventState.Inactive;
                                    statesToPersist.Add(eventInfo.Id, eventInfo.LastLoggedState);
                                    heatAlarmLevelToPersist.Add(eventInfo.Register, eventInfo.LastLoggedHeatAlarmLevel);
                                }
                            }
                        }
                    }
                }

                // Persist state information
                if (statesToPersist.Count > 0)
                {
                    // States and levels are written after the loop, so a poll that returns early
                    // persists nothing.
                    PersistStates(device, statesToPersist);
                }
                // Persist heat alarm level
                if (heatAlarmLevelToPersist.Count > 0)
                {
                    PersistHeatAlarmLevel(device, heatAlarmLevelToPersist);
                }
            }

            // Records are returned in the order the table was walked, with null and 0 passed as
            // the other two arguments.
            return new ResultFromPluginLogPoll(null, 0, eventRecords.ToArray());
        }
        #endregion private static methods

        #region public static methods
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static LogRecordEvent GetActiveEventInfo(EventInfo eventInfo, string effectValue, byte priority)
        {
            // The timestamp uses the host's UTC clock at the moment the record is created; no time
            // is read from the device.
            var timestamp = new Timestamp(device: new TimesyncInfo(), calendar: DateTime.UtcNow);

            // The Active enum value serves as both event number and effect, and the reason id is
            // the event Id as text.
            const uint eventCode = (uint)EventState.Active;

            return new LogRecordEvent(deviceTime: timestamp,
                causeId: eventInfo.Id,
                instigator: eventInfo.Id,
                eventNumber: eventCode,
                effect: eventCode,
                priority: priority,
                reasonId: eventInfo.Id.ToString(),
                causeH: eventInfo.CauseH,
                causeValue: eventInfo.CauseValue,
                effectH: eventInfo.EffectH,
                effectValue: effectValue);
        }

        /// <summary>
        /// Builds the same record shape as GetActiveEventInfo, but with the Inactive code as event
        /// number and effect.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static LogRecordEvent GetInactiveEventInfo(EventInfo eventInfo, string effectValue, byte priority)
        {
            var timestamp = new Timestamp(device: new TimesyncInfo(), calendar: DateTime.UtcNow);

            const uint eventCode = (uint)EventState.Inactive;

            return new LogRecordEvent(deviceTime: timestamp,
                causeId: eventInfo.Id,
                instigator: eventInfo.Id,
                eventNumber: eventCode,
                effect: eventCode,
                priority: priority,
                reasonId: eventInfo.Id.ToString(),
                causeH: eventInfo.CauseH,
                causeValue: eventInfo.CauseValue,
                effectH: eventInfo.EffectH,
                effectValue: effectValue);
        }

        /// <summary>
        /// Builds a fresh table on each call, so the device holds its own copy whose states it can
        /// change. Three events share Register 3300 and ValidRegister 3298 and are told apart by
        /// the single-bit masks 1024, 2048 and 256; all events start in state None.
        /// </summary>
        public static IList<EventInfo> GetAllEventInfo()
        {
            var eventInfo = new List<EventInfo>();
            eventInfo.Add(new EventInfo() { Id = 31146001, Register = 31146, ValidRegister = 31145, Mask = 1, LastLoggedState = EventState.None, CauseH = "H:10001", CauseValue = " ", EffectH = "H:20001", NumberRegisters = 1, LastLoggedHeatAlarmLevel = HeatAlarmLevel.None });
            eventInfo.Add(new EventInfo() { Id = 33000400, Register = 3300, ValidRegister = 3298, Mask = 1024, LastLoggedState = EventState.None, CauseH = "H:10002", CauseValue = " ", EffectH = "H:20002", NumberRegisters = 2, LastLoggedHeatAlarmLevel = HeatAlarmLevel.None });
            eventInfo.Add(new EventInfo() { Id = 33000800, Register = 3300, ValidRegister = 3298, Mask = 2048, LastLoggedState = EventState.None, CauseH = "H:10002", CauseValue = " ", EffectH = "H:20003", NumberRegisters = 2, LastLoggedHeatAlarmLevel = HeatAlarmLevel.None });
            eventInfo.Add(new EventInfo() { Id = 33000100, Register = 3300, ValidRegister = 3298, Mask = 256, LastLoggedState = EventState.None, CauseH = "H:10003", CauseValue = "", EffectH = "H:20004", NumberRegisters = 2, LastLoggedHeatAlarmLevel = HeatAlarmLevel.None });
            return eventInfo;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Reads one native value and treats logging as enabled only when its first raw value is
        /// the boolean true. A failed read, a null array, a null value or any non-bool type all
        /// give false.
        /// </summary>
        private static bool IsEventLoggingEnabled(IDevice device)
        {
            bool eventLoggingEnabled = false;

            var request = new RequestFromPluginNativeRead("162529537");
            var response = device.Send(request);
            if (response.IsOkay)
            {
                var rawValues = ((ResultToPluginNativeValues)response).RawValue;
                if (rawValues != null)
                {
                    object value = rawValues[0];
                    if (value != null && value.GetType() == typeof(Boolean))
                    {
                        eventLoggingEnabled = (bool)value;
                    }
                }
            }
            return eventLoggingEnabled;
        }
        #endregion
    }
}
