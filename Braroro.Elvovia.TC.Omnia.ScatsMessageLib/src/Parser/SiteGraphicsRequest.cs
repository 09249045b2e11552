/*
 * Builds the body of a site graphics request as a zero cause byte followed by the site id as word
 * bytes, and uses the shared site id check as its validation.
 */
using System.Collections.Generic;

using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.SiteGraphics;

        public int SiteId { get; set; }

        protected override byte[] GetMessageBody()
        {
            List<byte> messageData = new List<byte>();

            // Cause byte
            messageData.Add(0);

            // Site Id
            messageData.AddRange(ScatsUtils.UshortToWordBytes((ushort)SiteId));

            return messageData.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
