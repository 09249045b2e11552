using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// SCATS location graphics message.
    /// </summary>
    public class SiteGraphicsLocationRecord : SiteGraphicsRecord
    {
        /// <summary>
        /// Gets the record type.
        /// </summary>
        /// <value>The record type.</value>
        public override SiteGraphicsRecordType RecordType
        {
            get
            {
                return SiteGraphicsRecordType.Location;
            }
        }

        /// <summary>
        /// Gets the minimum length of the record body.
        /// </summary>
        /// <value>The minimum length of the record body.</value>
        public override ushort MinRecordBodyLength
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        ///  Location name.
        /// </summary>
        public string SuburbName { get; set; }

        /// <summary>
        ///  Division name.
        /// </summary>
        public string RtaDivision { get; set; }

        /// <summary>
        ///  Sheet number and grid reference.
        /// </summary>
        public string UbdMapReference { get; set; }

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="response">Response.</param>
        /// <param name="iRecordBody">I record body.</param>
        /// <param name="iResToIncrement">I res to increment.</param>
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            // Reads three strings in fixed order, each ending with '%'.
            int resIndex = iRecordBody;
            SuburbName = ScatsUtils.BytesToStringWithCharEnding(response, resIndex, (byte)'%', out resIndex);
            RtaDivision = ScatsUtils.BytesToStringWithCharEnding(response, resIndex, (byte)'%', out resIndex);
            UbdMapReference = ScatsUtils.BytesToStringWithCharEnding(response, resIndex, (byte)'%', out resIndex);
            iResToIncrement = resIndex;
        }
    }
}
