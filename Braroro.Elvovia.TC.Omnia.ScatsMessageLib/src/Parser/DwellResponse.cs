/*
 * Decodes the Dwell reply: from offset 3, a sequence number byte and a status byte cast to
 * DwellresponseStatus without a range check, so unknown codes stay as unnamed enum values.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class DwellResponse : ScatsResponse
    {                
        public override MessageType MessageType => MessageType.Dwell;

        public ushort SequenceNumber { get; set; }
        public DwellresponseStatus Status { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 3;
            this.SequenceNumber = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            this.Status = (DwellresponseStatus)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
        }
    }
}
