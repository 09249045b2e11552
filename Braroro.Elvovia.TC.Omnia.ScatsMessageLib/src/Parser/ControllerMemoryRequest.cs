/*
 * Builds a request to read one controller memory location. It shares the ControllerDetails message
 * type with ControllerDetailsRequest but ends in a page byte and an offset byte instead of 0xFF.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class ControllerMemoryRequest : ScatsRequest
    {        
        public override MessageType MessageType => MessageType.ControllerDetails;
        public ushort SequenceNumber { get; set; }
        
        public ushort SiteId { get; set; }
        
        public ushort ControllerPage { get; set; }
     
        public ushort OffsetWithinPage { get; set; }

        protected override byte[] GetMessageBody()
        {
            var body = new List<byte>() { (byte)this.SequenceNumber };
            body.AddRange(ScatsUtils.UshortToWordBytes(this.SiteId));
            // Page and offset are narrowed to bytes; validation limits them to 0 to 15 and 0 to
            // 255, so no bits are lost once it passes.
            body.Add((byte)this.ControllerPage);
            body.Add((byte)this.OffsetWithinPage);
            return body.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                   ScatsValidation.SiteIdValidation(SiteId, false) ??
                   ScatsValidation.RangeValuesValidation(ControllerPage, 0, 15, "controller Page") ??
                   ScatsValidation.RangeValuesValidation(OffsetWithinPage, 0, 255, "offset within page");
        }
    }
}
