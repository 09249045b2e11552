/*
 * Builds the ramp metering red time request body: a format byte, the sequence number, then one
 * six-byte entry for each ramp in RampList. The base class GetRequestMessage runs ValidationError
 * before GetMessageBody, so a body is built only for a valid sequence number, a non-empty list and
 * red times up to 1023.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SetRampMeteringSystemRedTimeRequest : ScatsRequest
    {
        public override MessageType MessageType
        {
            get
            {
                return MessageType.RampMetering;
            }
        }

        public UInt16 SequenceNumber { get; set; }

        public List<RampInfos> RampList { get; } = new List<RampInfos>();

        protected override byte[] GetMessageBody()
        {
            var bytes = new List<byte>();
            // format indicator
            bytes.Add((byte)0x02);
            // The cast keeps only the low 8 bits of SequenceNumber.
            bytes.Add((byte)SequenceNumber);
            foreach (RampInfos rampInfo in RampList)
            {
                
                //add port number and site id
                uint portAndSite = (uint)rampInfo.RampNumber << 3;
                portAndSite |= (uint)rampInfo.RampControllerSiteId << 9;

                // The ramp number starts at bit 3 and the site id at bit 9 of a 4-byte word,
                // followed by the 2-byte red time. For example, ramp 2 at site 100 gives 16 |
                // 51200 = 51216.
                bytes.AddRange(ScatsUtils.UintToDoubleWordBytes(portAndSite));
                // use Red Time instead of Green Time in retrieve rapm metering
                bytes.AddRange(ScatsUtils.UshortToWordBytes(rampInfo.RedTime));
            }
            return bytes.ToArray();
        }

        protected override string ValidationError()
        {
            string seqValidationError = ScatsValidation.SequenceNumberValidation(SequenceNumber);
            if (!string.IsNullOrEmpty(seqValidationError))
            {
                return seqValidationError;
            }
            if (RampList.Count == 0)
                return "RampList not set";
            foreach (RampInfos rampInfo in RampList)
            {
                if (rampInfo.RedTime > 1023)
                {
                    return "Ramp [RampNumber=" + rampInfo.RampNumber + ", RampControllerSiteId=" + rampInfo.RampControllerSiteId + "] RedTime \"" + rampInfo.RedTime + "\" not valid";
                }
            }
            return null;
        }
    }
}
