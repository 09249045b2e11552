/*
 * Builds a three-byte controller details body: the sequence number as one byte, keeping its low
 * eight bits, followed by the site id as a two-byte word.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ExtendedControllerDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType { get { return MessageType.ExtendedControllerDetails; } }
        public ushort SequenceNumber { get; set; }
        public int SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            List<byte> ml = new List<byte>();

            ml.Add((byte)SequenceNumber);
            ml.AddRange(ScatsUtils.UshortToWordBytes((ushort)SiteId));

            return ml.ToArray();
        }

        protected override string ValidationError()
        {
            // The ?? chain returns the first non-null error, so the site id is checked only when
            // the sequence number passes.
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ?? ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
