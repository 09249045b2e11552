/*
 * Decodes the controller memory reply, where the byte after the site id is either the page number
 * or a status code.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class ControllerMemoryResponse : ScatsResponse
    {        
        public override MessageType MessageType => MessageType.ControllerDetails;

        public ushort SequenceNumber { get; set; }        
        public ushort SiteId { get; set; }
        public ushort ControllerPage { get; set; }
        public DataModel.ControllerStatus Status { get; set; }
        public ushort OffsetWithinPage { get; set; }
        public ushort Value { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 3;

            SequenceNumber = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex);
            ushort status = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            // Values 0 to 15 are page numbers and imply success; higher values are status codes,
            // with anything above 0x90 clamped to 0x90, so 0x07 gives page 7 and 0xA3 gives status
            // 0x90.
            if (status <= 15)
            {
                ControllerPage = status;
                Status = DataModel.ControllerStatus.Success;
            }
            else
            {
                Status = (DataModel.ControllerStatus)((status > 0x90) ? 0x90 : status);
            }
            
            // Offset and value bytes are read only on success; otherwise they keep their default
            // of 0.
            if(Status == DataModel.ControllerStatus.Success)
            {
                OffsetWithinPage = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                Value = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            }
        }
    }
}
