/*
 * Builds a ramp metering request whose body is two bytes: the fixed value 3, marked as site
 * subtype, followed by the low byte of SequenceNumber. Only the sequence number is validated.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RampMeteringSystemRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.RampMetering;

        /// <summary>
        /// 1 byte
        /// </summary>
        public ushort SequenceNumber { get; set; }

        protected override byte[] GetMessageBody()
        {
            return new byte[] { (byte)(3) /*SiteSubtype*/, (byte)SequenceNumber };
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SequenceNumberValidation(SequenceNumber);
        }
    }
}
