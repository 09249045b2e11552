/*
 * Builds a region details request, which has an empty body and no fields to validate, so
 * ValidationError always returns null.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RegionDetailsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.RegionDetails;

        protected override byte[] GetMessageBody()
        {
            //No payload
            return new byte[] { };
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
