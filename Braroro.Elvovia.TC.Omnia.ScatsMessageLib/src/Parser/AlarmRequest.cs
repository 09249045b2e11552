/*
 * Encodes an alarm request. For types up to LastChangedAllAlarms the body is only a type byte;
 * later types also carry a user id and a list of alarm ids, which validation then requires.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class AlarmRequest : ScatsRequest
    {
        public AlarmRequest(AlarmRequestType requestType)
        {
            RequestType = requestType;
        }

        public List<uint> AlarmIds { get; } = new List<uint>();
        public override MessageType MessageType
        {
            get { return MessageType.Alarm; }
        }

        public AlarmRequestType RequestType { get; set; }
        public ushort UserId { get; set; }

        protected override byte[] GetMessageBody()
        {
            List<byte> result = new List<byte>() { (byte)RequestType };
            // Relies on enum order: every type declared after LastChangedAllAlarms gets the
            // extended body.
            if (RequestType > AlarmRequestType.LastChangedAllAlarms)
            {
                // Only the low 8 bits of UserId are sent, followed by three zero bytes and then
                // the 4-byte big-endian alarm ids.
                result.Add((byte)UserId);
                result.AddRange(new byte[3]);
                foreach (uint alarmId in AlarmIds)
                {
                    result.AddRange(ScatsUtils.UintToDoubleWordBytes(alarmId));
                }
            }

            return result.ToArray();
        }

        protected override string ValidationError()
        {
            if (RequestType <= AlarmRequestType.LastChangedAllAlarms)
            {
                return null;
            }
            return ScatsValidation.UserIdValidation(UserId) ??
                ScatsValidation.NotNullOrEmptyValidation(AlarmIds, nameof(AlarmIds));
        }
    }
}
