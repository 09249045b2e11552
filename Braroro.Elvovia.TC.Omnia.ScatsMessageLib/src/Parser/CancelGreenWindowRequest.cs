/*
 * Builds a GreenWindow request that cancels the window with the given request id: the body is a
 * zero byte, the request id word and a final 0xFFFF word.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class CancelGreenWindowRequest : ScatsRequest
    {        
        public CancelGreenWindowRequest(ushort requestId)
        {
            RequestId = requestId;
        }
        public override MessageType MessageType => MessageType.GreenWindow;

        public ushort RequestId { get; set; }

        protected override byte[] GetMessageBody()
        {
            var bytes = new List<byte>() { 0 };
            bytes.AddRange(ScatsUtils.UshortToWordBytes(RequestId));
            bytes.AddRange(ScatsUtils.UshortToWordBytes(0xFFFF));
            return bytes.ToArray();
        }
        protected override string ValidationError()
        {
            // Zero is the only rejected id; null signals that the request passes.
            return RequestId == 0 ? $"RequestId \"{RequestId}\" not valid" : null;
        }
    }
}
