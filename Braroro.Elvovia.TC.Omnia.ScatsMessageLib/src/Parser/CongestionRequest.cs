/*
 * Builds a Congestion request whose body is the single byte 1; CongestionResponse accepts only
 * replies carrying 1 at offset 3, and nothing here needs validating.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class CongestionRequest : ScatsRequest
    {        
        public override MessageType MessageType => MessageType.Congestion;
        protected override byte[] GetMessageBody()
        {
            return new byte[] { 1 };
        }
        protected override string ValidationError()
        {
            return null;
        }
    }
}
