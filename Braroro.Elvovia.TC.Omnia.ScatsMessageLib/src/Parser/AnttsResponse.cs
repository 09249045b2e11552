/*
 * Decodes an Antts message into an optional timestamp and a list of site tag records. Reading
 * starts after the four header bytes with the timestamp. It then repeats site id and tag id
 * records until the read position reaches the data length taken from the header. Each record also
 * takes eight extension bytes when the flag bit of the timestamp word is set.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Collections.Generic;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class AnttsResponse : ScatsResponse
    {      
        public override MessageType MessageType => MessageType.Antts;

        public DateTime? Timestamp { get; set; }
        public List<SiteTag> Tags { get; set; }

        protected override void Parse(byte[] response)
        {
            int nextIndex = 4;

            Timestamp = ScatsUtils.WordBytesToTimeStamp(response, nextIndex, out nextIndex);

            // Bit 15 of the timestamp word (XT) is read once and applies to every record in the
            // message.
            bool extendedTagFlag = ScatsUtils.BitToBool(ScatsUtils.WordBytesToUshort(response, 4), 15);

            Tags = new List<SiteTag>();
            ushort messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);
            while (nextIndex < messageDataLength)
            {
                var tagInfo = new SiteTag
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, nextIndex, out nextIndex),
                    TagId = ScatsUtils.DoubleWordBytesToUint(response, nextIndex, out nextIndex)
                };
                if (extendedTagFlag)
                {
                    // Without the flag, ExtendingTagData is left unset on every record.
                    tagInfo.ExtendingTagData = ScatsUtils.GetBytes(response, nextIndex, 8, out nextIndex);
                }
                Tags.Add(tagInfo);
            }
        }
    }
}
