/*
 * Decodes the Congestion reply for subtype 1 into two lists read in sequence after the header.
 * First come a count byte and that many uncongested site id words. Then come a count byte and that
 * many congested site records, each a site id plus a detector bitmask.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class CongestionResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Congestion;
        public List<ushort> UncongestedSites { get; set; }
        public List<SiteCongestedDetectors> CongestedSites { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 4;
            ushort i = 0;

            ushort uncongestedCount = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            UncongestedSites = new List<ushort>();
            for (; i < uncongestedCount; i++)
            {
                UncongestedSites.Add(ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex));
            }

            // The counter is shared with the first loop, so it must be reset or the second loop
            // would start at the first count and skip records.
            i = 0;
            ushort congestedCount = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            CongestedSites = new List<SiteCongestedDetectors>();
            for (; i < congestedCount; i++)
            {
                var siteCongestedDetectors = new SiteCongestedDetectors() { SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex) };
                var detectors = ScatsUtils.DoubleWordBytesToUint(response, nextIndex, out nextIndex);
                // Bits 0 to 23 map to detectors 1 to 24 and higher bits are ignored; a mask of 0x5
                // yields detectors 1 and 3.
                for (ushort j = 0; j <= 23; j++)
                {
                    if (ScatsUtils.BitToBool(detectors, j))
                    {
                        siteCongestedDetectors.DetectorsCongested.Add((ushort)(j + 1));
                    }
                }
                CongestedSites.Add(siteCongestedDetectors);
            }
        }
        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType) && response[3] == 1;
            }
            catch
            {
                return false;
            }
        }
    }
}
