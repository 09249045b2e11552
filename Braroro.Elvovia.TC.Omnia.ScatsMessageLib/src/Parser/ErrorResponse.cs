/*
 * Decodes an Error reply: byte 3 holds the message type of the rejected request and byte 4 the
 * error code, both cast to enums without range checks.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ErrorResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Error;
        public ErrorCode ErrorCode { get; set; }

        public Parser.MessageType InvalidRequestMessageType { get; set; }
        protected override void Parse(byte[] response)
        {
            this.InvalidRequestMessageType = (MessageType)response[3];
            this.ErrorCode = (ErrorCode)response[4];
        }
    }
}
