/*
 * Builds a DetectorCount request whose whole body is the request type, fixed at construction and
 * written as a single byte; there is nothing to validate.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;


namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class DetectorCountRequest : ScatsRequest
    {        
        public override MessageType MessageType => Parser.MessageType.DetectorCount;
        public DetectorCountRequestType RequestType { get; }

        public DetectorCountRequest(DetectorCountRequestType requestType)
        {
            RequestType = requestType;
        }

        protected override byte[] GetMessageBody()
        {
            return new byte[] { (byte)this.RequestType };
        }

        protected override string ValidationError()
        {
            return null;
        }      
    }
}
