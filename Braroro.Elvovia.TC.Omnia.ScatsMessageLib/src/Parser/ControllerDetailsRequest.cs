/*
 * Builds a ControllerDetails request body of the sequence number as one byte, the site id as a
 * word and a trailing 0xFF byte.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class ControllerDetailsRequest : ScatsRequest
    {        
        public override MessageType MessageType => MessageType.ControllerDetails;

        public ushort SequenceNumber { get; set; }

        public int SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            var body = new List<byte>() { (byte)this.SequenceNumber };
            body.AddRange(ScatsUtils.UshortToWordBytes((ushort)this.SiteId));
            body.Add((byte)0xFF);
            return body.ToArray();
        }

        protected override string ValidationError()
        {
            // Checks run in order and the first non-null message is returned, so a bad sequence
            // number hides a bad site id.
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ?? ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
