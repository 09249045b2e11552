using System;
using System.Collections.Generic;
using DataModel = Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsDetectorRecord : SiteGraphicsRecord
    {
        /// <summary>
        /// Gets the record type.
        /// </summary>
        /// <value>The record type.</value>
        public override DataModel.SiteGraphicsRecordType RecordType
        {
            get
            {
                return DataModel.SiteGraphicsRecordType.Detector;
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
                return 4;
            }
        }

        /// <summary>
        /// List of Detectors with details
        /// </summary>
        public List<DataModel.DetectorDetails> Detectors { get; set; }

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="response">Response.</param>
        /// <param name="iRecordBody">I record body.</param>
        /// <param name="iResToIncrement">I res to increment.</param>
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            // Each detector is 4 bytes, one byte per field, each with an offset of 63. Reading
            // stops at a byte that matches a record type.
            int resIndex = iRecordBody;
            Detectors = new List<DataModel.DetectorDetails>();
            while(resIndex < response.Length)
            {
                if(Enum.IsDefined(typeof(DataModel.SiteGraphicsRecordType), (DataModel.SiteGraphicsRecordType)response[resIndex]))
                {
                    break;
                }

                var detectorDetails = new DataModel.DetectorDetails();

                // Detector number
                detectorDetails.DetectorNumber =
                    (int)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - RecordNumberOffset; // offset of 63, 1 byte
                // Arm number
                detectorDetails.ArmNumber = (int)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - RecordNumberOffset; // offset of 63, 1 byte
                // Lane number
                detectorDetails.LaneNumber = (int)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - 32 - RecordNumberOffset; // offset of 63, 1 byte
                // Position in Lane in meters from the stop line
                detectorDetails.DetectorPosition = (int)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - RecordNumberOffset - 4 & 31; // offset of 63, 1 byte
                Detectors.Add(detectorDetails);
                Logger.Debug($"Site graphics detector {detectorDetails.DetectorNumber,2} arm {detectorDetails.ArmNumber} lane {detectorDetails.LaneNumber} position {detectorDetails.DetectorPosition}");
            }
            iResToIncrement = resIndex;
        }
    }
}
