/*
 * Builds the Congestion subtype 3 request: the byte 3 followed by one word per site id in list
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class DetectorCongestionIndexRequest : ScatsRequest
    {        
        public override MessageType MessageType => MessageType.Congestion;
        public List<ushort> SiteIds { get; set; }
        protected override byte[] GetMessageBody()
        {
            var bytes = new List<byte>() { 3 };
            foreach(var siteId in SiteIds)
            {
               bytes.AddRange(ScatsUtils.UshortToWordBytes(siteId));
            }
            return bytes.ToArray();
        }
        protected override string ValidationError()
        {
            // Rejects a null or empty SiteIds list; the body loop would throw on null.
            return ScatsValidation.NotNullOrEmptyValidation(SiteIds,nameof(SiteIds));
        }
    }

}
