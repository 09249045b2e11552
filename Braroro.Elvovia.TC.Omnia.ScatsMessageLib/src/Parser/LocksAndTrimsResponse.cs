/*
 * Reads a locks-and-trims reply. Starting at offset 3, it takes a sequence number and then a
 * status code, each through ByteToUshort, which hands back the next read position.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class LocksAndTrimsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.LocksAndTrims;

        public ushort SequenceNumber { get; set; }

        public LocksAndTrimsResponseStatus Status { get; set; }

        protected override void Parse(byte[] response)
        {
            int index = 3;
            SequenceNumber = ScatsUtils.ByteToUshort(response, index, out index);
            Status = (LocksAndTrimsResponseStatus)ScatsUtils.ByteToUshort(response, index, out index);
        }
    }
}
