/*
 * Decodes a ramp metering reply into a list of stations, each with its detectors.
 * IsValidMessageResponse accepts a reply only when the shared ScatsUtils check passes and byte 3
 * equals 1. Parse then reads the sequence number and consumes station records up to the data
 * length given by GetMessageDataLength.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class RampMeteringSystemResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RampMetering;

        public ushort SequenceNumber { get; set; }

        public List<StationInfos> Stations { get; set; }

        protected override void Parse(byte[] response)
        {
            int i = 4; //Skip site subtype and response code
            SequenceNumber = ScatsUtils.ByteToUshort(response, i, out i);
            //According to doc, the station count is not passed. Byte count to excluded the CRC
            ushort datalength = ScatsUtils.GetMessageDataLength(response);
            Stations = new List<StationInfos>();
            // No station count is sent, so records are read back to back until the read position
            // reaches the data length. Each record is a double word of packed fields, a detector
            // count byte and one word per detector.
            while (i < datalength)
            {
                var station = new StationInfos();
                uint stationInfos = ScatsUtils.DoubleWordBytesToUint(response, i, out i);
                station.DetectorCategory = (StationDetectorCategory)ScatsUtils.BitsToUshort(stationInfos, 0, 3);
                station.RampNumber = ScatsUtils.BitsToUshort(stationInfos, 3, 2);
                station.RampControllerSiteId = ScatsUtils.BitsToUshort(stationInfos, 8, 16);
                ushort detectorcount = ScatsUtils.ByteToUshort(response, i, out i);
                for (ushort cpt = 0; cpt < detectorcount; cpt++)
                {
                    var detector = new StationDetector();
                    ushort detectorData = ScatsUtils.WordBytesToUshort(response, i, out i);
                    // A detector word of 255 marks the detector as faulty and leaves Occupancy and
                    // Count unset. Any other value is split into those two fields.
                    if (detectorData == 255)
                    {
                        detector.IsFaulty = true;
                    }
                    else
                    {
                        detector.Occupancy = ScatsUtils.BitsToUshort(detectorData, 0, 10);
                        detector.Count = ScatsUtils.BitsToUshort(detectorData, 10, 15);
                    }
                    station.Detectors.Add(detector);
                }
                Stations.Add(station);
            }
        }

        /// <summary>
        /// Overrides Message Validation To be specific for Ramp Metering
        /// </summary>
        /// <param name="response">Response Object Type</param>
        protected override bool IsValidMessageResponse(byte[] response)
        {
            // Any exception during the check, such as reading byte 3 of a shorter array, makes the
            // response invalid instead of propagating.
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType.RampMetering) && response[3] == 1;
            }
            catch { return false; }
        }
    }
}
