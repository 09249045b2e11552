/*
 * Decodes the Congestion reply for subtype 2 into a list of per-site congestion indices. After the
 * header a count byte gives the number of records, and each record is a site id word followed by
 * one byte cast to SiteCongestionIndex.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class CongestionIndexResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.Congestion;
        public List<ushort> UncongestedSites { get; set; }
        public List<SiteCongestion> SitesCongestion { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 4;
            ushort i = 0;

            ushort siteCount = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            SitesCongestion = new List<SiteCongestion>();
            for (; i < siteCount; i++)
            {
                var siteCongestion = new SiteCongestion()
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex),
                    SiteCongestionIndex = (SiteCongestionIndex)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex),
                };
                SitesCongestion.Add(siteCongestion);

            }
        }
        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {
                // Only Congestion messages with subtype byte 2 at offset 3 pass, which keeps
                // replies for subtypes 1 and 3 away from this parser; any exception, such as one
                // from a too-short array, counts as invalid.
                return ScatsUtils.IsValidMessage(response, MessageType) && response[3] == 2;
            }
            catch
            {
                return false;
            }
        }
    }
}
