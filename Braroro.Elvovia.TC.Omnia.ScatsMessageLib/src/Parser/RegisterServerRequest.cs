/*
 * Builds a register server request that carries four message type numbers, one byte each, in order
 * 1 to 4.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RegisterServerRequest : ScatsRequest
    {
        /// <summary>
        /// Each new message type is checked against this 151 to 250 range, with 0 passed as the
        /// additional specific value. Values such as 150 or 251 fail.
        /// </summary>
        private const ushort MinMessageType = 151;
        private const ushort MaxMessageType = 250;

        public override MessageType MessageType => MessageType.RegisterServer;

        public ushort NewMessageType1 { get; set; }

        public ushort NewMessageType2 { get; set; }

        public ushort NewMessageType3 { get; set; }

        public ushort NewMessageType4 { get; set; }

        protected override byte[] GetMessageBody()
        {
            return new byte[] { (byte)NewMessageType1, (byte)NewMessageType2, (byte)NewMessageType3, (byte)NewMessageType4 };
        }

        protected override string ValidationError()
        {
            // Fields are checked in order 1 to 4, and only the first failing field's message is
            // returned. Null means all four passed.
            return (
                ScatsValidation.RangeAndSpecificValueValidation(NewMessageType1, RegisterServerRequest.MinMessageType, RegisterServerRequest.MaxMessageType, (ushort)0, "NewMessageType1") ??
                ScatsValidation.RangeAndSpecificValueValidation(NewMessageType2, RegisterServerRequest.MinMessageType, RegisterServerRequest.MaxMessageType, (ushort)0, "NewMessageType2") ??
                ScatsValidation.RangeAndSpecificValueValidation(NewMessageType3, RegisterServerRequest.MinMessageType, RegisterServerRequest.MaxMessageType, (ushort)0, "NewMessageType3") ??
                ScatsValidation.RangeAndSpecificValueValidation(NewMessageType4, RegisterServerRequest.MinMessageType, RegisterServerRequest.MaxMessageType, (ushort)0, "NewMessageType4")
                );
        }
    }
}
