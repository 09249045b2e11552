/*
 * Reads a register server reply. From offset 3 it takes four consecutive message type values, each
 * through ByteToUshort, which returns the position of the next field through its out parameter.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RegisterServerResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RegisterServer;

        public ushort NewMessageType1 { get; set; }

        public ushort NewMessageType2 { get; set; }

        public ushort NewMessageType3 { get; set; }

        public ushort NewMessageType4 { get; set; }

        protected override void Parse(byte[] response)
        {
            int i = 3; //Skip msg type
            NewMessageType1 = ScatsUtils.ByteToUshort(response, i, out i);
            NewMessageType2 = ScatsUtils.ByteToUshort(response, i, out i);
            NewMessageType3 = ScatsUtils.ByteToUshort(response, i, out i);
            NewMessageType4 = ScatsUtils.ByteToUshort(response, i, out i);
        }
    }
}
