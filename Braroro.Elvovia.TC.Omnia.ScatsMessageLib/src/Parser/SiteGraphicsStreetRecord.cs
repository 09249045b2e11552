/*
 * Parses the street section of a site graphics reply into index numbers and names, stopping at the
 * first entry byte that equals a defined record type and returning that index.
 */
using System.Collections.Generic;

using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsStreetRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.Street;

        public override ushort MinRecordBodyLength => 3;



        public List<StreetDetails> StreetList { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;

            StreetList = new List<StreetDetails>();

            while (i < response.Length)
            {
                if (System.Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }

                // The raw number has 0x20 and RecordNumberOffset taken off, 0x5f in all, so 0x60
                // gives index 1. The name that follows runs up to the 0x25 delimiter.
                this.StreetList.Add(new StreetDetails()
                {
                    IndexNumber = ScatsUtils.ByteToUshort(response, i, out i) - 0x20 - RecordNumberOffset,
                    StreetName = ScatsUtils.BytesToStringWithCharEnding(response, i, SiteGraphicsRecord.StringDelimiterChar, out i)
                });
            }

            iResToIncrement = i;
        }
    }
}
