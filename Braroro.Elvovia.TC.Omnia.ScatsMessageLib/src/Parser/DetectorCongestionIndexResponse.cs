/*
 * Decodes the Congestion subtype 3 reply into per-site detector indices. Site records repeat until
 * the read position reaches the header's data length. Each holds a site id word, a detector count
 * byte and that many bytes, each packing a degree-of-saturation index and a flow-ratio index.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class DetectorCongestionIndexResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Congestion;
        public List<ushort> UncongestedSites { get; set; }
        public List<SiteDetectorsCongestionIndex> DetectorsCongestion { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 4;
            ushort messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);
            DetectorsCongestion = new List<SiteDetectorsCongestionIndex>();
            while (nextIndex < messageDataLength)
            {
                var siteCongestion = new SiteDetectorsCongestionIndex() { SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex) };
                ushort detectorsCount = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                for (ushort i = 0; i < detectorsCount; i++)
                {
                    var detectorCongestion = new DetectorCongestionIndex();
                    ushort tmp = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
                    // The two indices come from the fields BitsToUshort extracts at (0, 3) and (3,
                    // 3) of the same byte.
                    detectorCongestion.DegreeOfSaturationIndex = (DegreeOfSaturationIndex)ScatsUtils.BitsToUshort(tmp, 0, 3);
                    detectorCongestion.FlowRatioIndex = (FlowRatioIndex)ScatsUtils.BitsToUshort(tmp, 3, 3);
                    siteCongestion.DetectorsCongestionIndex.Add(detectorCongestion);
                }
                DetectorsCongestion.Add(siteCongestion);
            }
        }
        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {
                // Only subtype byte 3 at offset 3 passes, keeping replies for subtypes 1 and 2
                // out; exceptions count as invalid.
                return ScatsUtils.IsValidMessage(response, MessageType) && (response[3]==3);
            }
            catch
            {
                return false;
            }
        }
    }
}
