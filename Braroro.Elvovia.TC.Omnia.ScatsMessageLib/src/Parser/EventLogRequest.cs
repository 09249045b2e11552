/*
 * Turns an event log request into its body bytes and checks it before sending. GetMessageBody
 * writes, in order, the event log message type byte, an optional date as a double word, one flags
 * byte, optional alarm bytes and the text message, limited to 100 bytes by the string helper.
 * ValidationError reports an alarm value out of range, or an alarm-type flag with no alarm
 * request, and returns null when it finds neither.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class EventLogRequest : ScatsRequest
    {
        public override MessageType MessageType { get { return MessageType.EventLog; } }

        public EventLogMessageType EventLogMessageType { get; set; }
        public DateTime? DateTime { get; set; }
        /// <summary>
        /// Created once in the constructor and never replaced; callers add to this list rather than
        /// assign a new one.
        /// </summary>
        public List<EventLogRequestFlag> Flags { get; }
        public EventLogRequestAlarm AlarmRequest { get; set; }
        public string TextMessage { get; set; }

        private const ushort TextMessageMaxLength = 100;

        public EventLogRequest()
        {
            Flags = new List<EventLogRequestFlag>();
        }

        protected override byte[] GetMessageBody()
        {
            List<byte> ml = new List<byte>();

            ml.Add((byte)EventLogMessageType);

            if (DateTime != null)
            {
                // Here DateTime names the nullable property, not the type. With no date set, no
                // date bytes are written and the flags byte follows the type byte directly.
                ml.AddRange(ScatsUtils.DataTimeToDoubleWord(DateTime.Value));
            }

            ushort flags = 0;

            // Add flags
            if (Flags.Count > 0)
            {
                // Bit 7 is set whenever any flag is present, then each flag is ORed in; for
                // example one flag of value 4 gives 132. The result is cast to a byte, so only the
                // low eight bits reach the body.
                flags = 128;
                foreach (EventLogRequestFlag f in Flags)
                {
                    flags = (ushort)(flags | (ushort)f);
                }
            }

            // Add alarm type 
            if (AlarmRequest != null)
            {
                flags |= 128; // Always the first flag if using alarms
                flags |= (ushort)EventLogRequestFlag.AlarmTypeFlag; // Always the second flag when using alarms
            }

            ml.Add((byte)flags);

            // Add alarm byte
            if (AlarmRequest != null)
            {
                // Any alarm type other than AllAlarms writes 255 here, and the extended type then
                // follows it with its value as a two-byte word.
                byte alarmTypeValue = 255;
                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.AllAlarms)
                {
                    alarmTypeValue = (byte)AlarmRequest.AlarmTypeValue;
                }
                ml.Add(alarmTypeValue);

                if(AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.ExtendedAlarmTypeAllocatedByRta)
                {
                    ml.AddRange(ScatsUtils.UshortToWordBytes((ushort)AlarmRequest.AlarmTypeValue));
                }
            }

            // A null or empty text is rejected by an exception while the body is built, not by
            // ValidationError.
            if (string.IsNullOrEmpty(TextMessage))
            {
                throw new ArgumentException($"{nameof(TextMessage)} not set");
            }
            ml.AddRange(ScatsUtils.StringToBytes(TextMessage, TextMessageMaxLength));
            return ml.ToArray();
        }

        protected override string ValidationError()
        {
            if (AlarmRequest != null)
            {
                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.AllAlarms)
                {
                    // AllAlarms values must lie in 1 to 254, so they fit in the single alarm byte
                    // and never equal the 255 written for the other types.
                    string error = ScatsValidation.RangeValuesValidation(AlarmRequest.AlarmTypeValue, 1, 254, nameof(AlarmRequest) + "." + nameof(AlarmRequest.AlarmTypeValue));
                    if (!string.IsNullOrEmpty(error)) { return error; }
                }

                if (AlarmRequest.RequestAlarmType == EventLogRequestAlarmType.ExtendedAlarmTypeAllocatedByRta)
                {
                    string error = ScatsValidation.RangeValuesValidation((int)AlarmRequest.AlarmTypeValue, 1, 0xFFFF, nameof(AlarmRequest) + "." + nameof(AlarmRequest.AlarmTypeValue));
                    if (!string.IsNullOrEmpty(error)) { return error; }
                }
            }

            foreach (EventLogRequestFlag f in Flags)
            {
                if (f == EventLogRequestFlag.AlarmTypeFlag && AlarmRequest == null)
                {
                    return $"{nameof(AlarmRequest)} not set";
                }
            }
            return null;
        }
    }
}
