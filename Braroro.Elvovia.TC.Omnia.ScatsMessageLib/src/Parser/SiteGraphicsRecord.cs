/*
 * Base class for site graphics records. MergeFrom checks that the buffer exists and holds at least
 * MinRecordBodyLength bytes from the body start, then runs the subclass Parse, which fills the
 * record and returns the index after it. Any failure along that path is logged at info level. It
 * is then rethrown as an ArgumentException that names the record type by name and number and
 * carries only the original message text.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public abstract class SiteGraphicsRecord
    {
        /// <summary>
        /// Subtracted from raw number values to give record numbers, so a raw value of 0x40 gives
        /// 1.
        /// </summary>
        protected const int RecordNumberOffset = 0x3f;
        /// <summary>
        /// Byte that ends street name strings in the street record.
        /// </summary>
        protected const int StringDelimiterChar = 0x25;

        public abstract SiteGraphicsRecordType RecordType { get; }

        public abstract ushort MinRecordBodyLength { get; }

        protected abstract void Parse(byte[] response, int iRecordBody, out int iResToIncrement);

        public void MergeFrom(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            try
            {
                if (response == null)
                {
                    throw new ArgumentNullException(nameof(response));
                }

                if (response.Length - iRecordBody < this.MinRecordBodyLength)
                {
                    throw new ValidationException("response too small");
                }

                this.Parse(response, iRecordBody, out iResToIncrement);
            }
            catch (Exception e)
            {
                Logger.Info(e.ToString());
                throw new ArgumentException($"Site graphics record {this.RecordType.ToString()} ({(int)this.RecordType}) not valid: " + e.Message);
            }
        }
    }
}
