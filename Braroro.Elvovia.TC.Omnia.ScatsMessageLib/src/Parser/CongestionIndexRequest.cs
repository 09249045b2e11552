/*
 * Builds a Congestion request whose body is the single byte 2; CongestionIndexResponse accepts
 * only replies carrying 2 at offset 3, and nothing here needs validating.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class CongestionIndexRequest : ScatsRequest
    {        
        public override MessageType MessageType => MessageType.Congestion;
        protected override byte[] GetMessageBody()
        {
            return new byte[] { 2 };
        }
        protected override string ValidationError()
        {
            return null;
        }
    }
}
