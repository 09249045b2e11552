/*
 * Decodes a DatabaseQuery reply: sequence and session bytes, then an info byte holding the
 * response type and three flags. The payload after that is read as result fields for success or
 * column headings, and as an error text for an SQL error. It is ignored otherwise, leaving Result
 * and SqlErrorMessage null.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class DatabaseQueryResponse : ScatsResponse
    {        
        public override MessageType MessageType => MessageType.DatabaseQuery;

        public override string MinScatsVersionSuppported => "6.8.1";

        public byte Sequence { get; set; }
        public byte Session { get; set; }
        public QueryResponseType ResponseType { get; set; }
        public bool IsNotFirtResponse { get; set; }
        public bool IsNotLastResponse { get; set; }
        public bool IsLastRecord { get; set; }
        public string[] Result { get; set; }
        public string SqlErrorMessage { get; set; }
        protected override void Parse(byte[] response)
        {
            int nextIndex = 3;
            Sequence = (byte)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            Session = (byte)ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            ushort info = ScatsUtils.ByteToUshort(response, nextIndex, out nextIndex);
            ResponseType = (QueryResponseType)ScatsUtils.BitsToUshort(info, 0, 3);
            IsNotFirtResponse = ScatsUtils.BitToBool(info, 4);
            IsNotLastResponse = ScatsUtils.BitToBool(info, 5);
            IsLastRecord = ScatsUtils.BitToBool(info, 6);
            if (ResponseType == QueryResponseType.Success || ResponseType == QueryResponseType.ColumnHeadings)
            {
                ushort dataLength = ScatsUtils.GetMessageDataLength(response, 0);
                // The payload runs from the read position to the data length plus 2, so a data
                // length of 20 with the position at 6 reads 16 bytes.
                string data = Encoding.ASCII.GetString(response, nextIndex, dataLength + 2 - nextIndex);
                // Null characters are dropped and fields are split on vertical tabs, so "a\vb\0"
                // becomes the two fields a and b.
                Result = data.Replace("\0","").Split('\v');
            }
            else if (ResponseType == QueryResponseType.SqlErrorMessage)
            {
                ushort messageDataLength = ScatsUtils.GetMessageDataLength(response, 0);
                this.SqlErrorMessage = ScatsUtils.BytesToStringWithTrailingZero(response, nextIndex, messageDataLength + 2 - nextIndex, out nextIndex);
            }
        }
    }
}
