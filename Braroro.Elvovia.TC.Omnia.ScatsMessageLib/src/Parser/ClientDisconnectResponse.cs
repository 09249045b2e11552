/*
 * Decodes a client disconnect notice whose only payload is the client id, read from the single
 * byte at offset 4 right after the header.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class ClientDisconnectResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RegisterServer;
        public ushort ClientId { get; set; }
        protected override void Parse(byte[] response)
        {
            int nextIndex = 4;
            ClientId = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
        }
    }
}
