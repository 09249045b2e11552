using System;
using System.Collections.Generic;
using DataModel = Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsDetectorFeederRecord : SiteGraphicsRecord
    {
        /// <summary>
        /// Gets the record type.
        /// </summary>
        /// <value>The record type.</value>
        public override DataModel.SiteGraphicsRecordType RecordType
        {
            get
            {
                return DataModel.SiteGraphicsRecordType.DetectorFeeder;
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
                return 7;
            }
        }

        /// <summary>
        /// The position of the controller building to aid location within the intersection
        /// </summary>
        public int ControllerPosition { get; set; }

        /// <summary>
        /// List of Detector feeder details for Detector 
        /// </summary>
        public List<DetectorFeeders> DetectorFeedersList { get; set; }

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="response">Response.</param>
        /// <param name="iRecordBody">I record body.</param>
        /// <param name="iResToIncrement">I res to increment.</param>
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            // Walks a sequence of markers. A byte of 64 starts the controller position, a byte
            // from 65 to 71 starts a new feeder, and any other byte begins a polyline that ends at
            // '%' (37).
            int resIndex = iRecordBody;
            DetectorFeedersList = new List<DetectorFeeders>();
            DetectorFeeders currentFeeder = new DetectorFeeders();

            while (resIndex < response.Length)
            {
                if (Enum.IsDefined(typeof(DataModel.SiteGraphicsRecordType), (DataModel.SiteGraphicsRecordType)response[resIndex]))
                {
                    break;
                }
                if (response[resIndex] == 64) // starting point
                {
                    // Subtracting 63 from marker 64 gives feeder number 1.
                    currentFeeder.DetectorFeederNumber = (int)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - RecordNumberOffset;
                    ControllerPosition = (int)ScatsUtils.BytesToLong(response, resIndex, 3, out resIndex); // 3 byte
                    // Skips the 5 bytes of the last line's coordinates, which are not shown.
                    resIndex += 5; // skip coordinates of the last line, because it should not print
                }
                else if (response[resIndex] >= 65 && response[resIndex] <= 71) // new feeder number
                {
                    // start data for new feeder detector      
                    DetectorFeedersList.Add(currentFeeder);
                    currentFeeder = new DetectorFeeders();
                    currentFeeder.DetectorFeederNumber = (int)ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - RecordNumberOffset;
                }
                else // real point
                {
                    DataModel.Polyline points = new DataModel.Polyline();
                    // Each point is 3 bytes. Fewer than 3 bytes left ends the polyline without
                    // adding it, and those bytes are skipped.
                    if (resIndex + 2 >= response.Length)
                    {
                        resIndex = response.Length;
                    }
                    while (resIndex+2 < response.Length)
                    {
                        points.Points.Add((int)ScatsUtils.BytesToLong(response, resIndex, 3, out resIndex)); // 3 byte
                        if (resIndex < response.Length && response[resIndex] == 37)// line end found
                        {
                            currentFeeder.Feeders.Add(points);
                            resIndex++;
                            break;
                        }
                    }
                }
            }
            Logger.Debug("Site graphics detector feeder " + currentFeeder.DetectorFeederNumber + " points " + currentFeeder.Feeders.Count);
            // Adds the feeder still in progress, so the list is never empty after parsing.
            DetectorFeedersList.Add(currentFeeder); // add last detector

            iResToIncrement = resIndex;
        }
    }
}
