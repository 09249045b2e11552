/*
 * Decodes a green window reply: a request id word, then three-byte site records made of a site id
 * word and a status byte, read until the offset reaches the message data length.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class GreenWindowResponse : ScatsResponse
    {
        public override MessageType MessageType { get { return MessageType.GreenWindow; } }
        public ushort RequestId { get; set; }
        public List<SiteGreenWindowresponse> SiteList { get; set; }

        protected override void Parse(byte[] response)
        {
            int offset = 3;
            RequestId = ScatsUtils.WordBytesToUshort(response, offset, out offset);
            var dataLenght = ScatsUtils.GetMessageDataLength(response);
            // The list is created only when null, so parsing into the same instance again appends
            // to the earlier sites.
            if (SiteList == null)
            {
                SiteList = new List<SiteGreenWindowresponse>();
            }
            while (offset < dataLenght)
            {
                
                // Initializer order matters: reading the site id advances the offset before the
                // status is read.
                var responseSite = new SiteGreenWindowresponse
                {
                  SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset)
                  ,Status = (SiteGreenWindowStatus)ScatsUtils.ByteToUshort(response, offset, out offset)
                };
                SiteList.Add(responseSite);
            }
        }
    }
}
