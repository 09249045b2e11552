/*
 * Decodes the DateTime reply from a year word at offset 3 and single bytes for month through
 * second at offsets 5 to 9.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class DateTimeResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.DateTime;
        public DateTime DateTimeUtc { get; set; }

        protected override void Parse(byte[] response)
        {
            int year = ScatsUtils.WordBytesToUshort(response, 3);
            int month = response[5];
            int day = response[6];
            int hour = response[7];
            int minute = response[8];
            int second = response[9];
            // The value is built as local time and converted to UTC; out-of-range fields make the
            // DateTime constructor throw, uncaught here.
            this.DateTimeUtc = new DateTime(year, month, day, hour, minute, second).ToUniversalTime();
        }
    }
}
