/*
 * Decodes a site graphics reply: status and site id follow the command byte, and records follow
 * only when the status is OK. Each record starts with a type byte. NewRecord on that type supplies
 * the matching record object, and its MergeFrom parses the body and moves the shared index past
 * it. Records are read back to back in this way until the computed end bound.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.SiteGraphics;

        public ushort SiteId { get; set; }

        public SiteGraphicsResponseStatus Status { get; set; }

        /// <summary>
        /// Stays null when the status is not OK. Because it is keyed by record type, only the first
        /// record of each type is kept; later ones are still parsed so the index moves past them. A
        /// type with no record object is stored as null.
        /// </summary>
        public Dictionary<SiteGraphicsRecordType, SiteGraphicsRecord> Data { get; set; }

        protected override void Parse(byte[] response)
        {
            int iRes = ScatsUtils.CommandOffset + 1;

            Status = (SiteGraphicsResponseStatus)ScatsUtils.ByteToUshort(response, iRes, out iRes);
            SiteId = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            Logger.Trace("received Site graphics for site " + SiteId);

            // If status is not OK, return, because no more data are present
            if (this.Status != SiteGraphicsResponseStatus.OK)
            {
                Logger.Debug("SiteGraphicsResponse: " + Status);
                return;
            }

            int messageDataLength = ScatsUtils.GetMessageDataLength(response) + ScatsUtils.SenderTerminalIdLength;
            // The loop bound is the data length plus the sender terminal id length, less the index
            // reached after the header.
            int messageRecordsMinStartIndex = messageDataLength - iRes;

            this.Data = new Dictionary<SiteGraphicsRecordType, SiteGraphicsRecord>();

            while (iRes < messageRecordsMinStartIndex)
            {
                SiteGraphicsRecordType recordType = (SiteGraphicsRecordType)ScatsUtils.ByteToUshort(response, iRes, out iRes);
                // create new record
                SiteGraphicsRecord currentRecord = recordType.NewRecord();

                // When there is no record object, only the type byte is consumed, so the next pass
                // reads the following byte as a type.
                if (currentRecord != null)
                {
                    currentRecord.MergeFrom(response, iRes, out iRes);
                }
                
                if (!this.Data.ContainsKey(recordType))
                {
                    this.Data.Add(recordType, currentRecord);
                }
            }
        }
    }
}
