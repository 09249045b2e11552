/*
 * Builds a DatabaseQuery request carrying an SQL text, with the same minimum SCATS version
 * override as DatabaseQueryResponse.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{    
    public class DatabaseQueryRequest : ScatsRequest
    {       
        public DatabaseQueryRequest(string sql)
        {
            Sequence = 0;
            Session = 0;
            Query = sql;
        }
        public override MessageType MessageType => MessageType.DatabaseQuery;

        public override string MinScatsVersionSuppported => "6.8.1";

        public byte Sequence { get; set; }
        public byte Session { get; set; }
        public string Query { get; set; }

        protected override byte[] GetMessageBody()
        {
            // Sequence and session, both 0 from the constructor, are followed by a zero byte and
            // then the query bytes; a null or empty query is rejected by validation.
            var body = new List<byte> { Sequence, Session, 0 };
            body.AddRange(ScatsUtils.StringToBytes(Query));
            return body.ToArray();
        }
        protected override string ValidationError()
        {
            return ScatsValidation.NotNullOrEmptyValidation(Query, nameof(Query));
        }
    }
}
