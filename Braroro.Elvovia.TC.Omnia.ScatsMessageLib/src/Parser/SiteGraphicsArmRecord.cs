using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// SCATS arm graphics message.
    /// </summary>
    public class SiteGraphicsArmRecord : SiteGraphicsRecord
    {
        /// <summary>
        /// Gets the record type.
        /// </summary>
        /// <value>The record type.</value>
        public override SiteGraphicsRecordType RecordType
        {
            get
            {
                return SiteGraphicsRecordType.Arm;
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
                return 29;
            }
        }

        /// <summary>
        /// Gets or sets the arm list.
        /// </summary>
        public List<ArmDetails> ArmList { get; set; }

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="response">Response.</param>
        /// <param name="iRecordBody">I record body.</param>
        /// <param name="iResToIncrement">I res to increment.</param>
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            // Reads arm records until the buffer ends or a byte equal to a defined record type
            // starts the next record.
            int resIndex = iRecordBody;
            ArmList = new List<ArmDetails>();
            while(resIndex < response.Length)
            {
                if(Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[resIndex]))
                {
                    break;
                }

                var armDetails = new ArmDetails();

                //Arm number
                armDetails.ArmNumber = ScatsUtils.ByteToUshort(response, resIndex, out resIndex)- RecordNumberOffset; // offset of 63, 1 byte

                //Name index of the street on this arm
                armDetails.StreetNameIndex =
                    ScatsUtils.ByteToUshort(response, resIndex, out resIndex) - 32 - RecordNumberOffset; // offset of 63, 1 byte

                //Angle of the arm [deg]
                armDetails.AngleOfArm = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Arm offset
                armDetails.Offset = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Lane configuration (0XC400 is the bus lane)
                armDetails.LaneConfiguration = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Pedestrian type ('CT' – countdown; '  for normal)
                armDetails.PedestrianType = ScatsUtils.BytesToStringWithTrailingZero(response, resIndex, 2, out resIndex); // 2 bytes

                //Median type ('U' = U-turn, 'R' = Right turn box, 'H'=Right turn hook, ' '=none)
                armDetails.MedianType = ScatsUtils.BytesToStringWithTrailingZero(response, resIndex, 1, out resIndex); // 1 byte

                //Break ('B' = Yes  for no breaks)
                armDetails.Break = ScatsUtils.BytesToStringWithTrailingZero(response, resIndex, 1, out resIndex); // 1 byte

                //Number of lanes on side 1 of the arm
                armDetails.Side1 = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Number of lanes on side 2  of the arm
                armDetails.Side2 = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Lane number of entry lane
                armDetails.Entry = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Lane number of exit lane (led lane)
                armDetails.Exit = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Arm number of exit arm
                armDetails.ExitArm = ScatsUtils.ByteToUshort(response, resIndex, out resIndex); // 1 byte

                //Cyclic code for slip lane pedestrian crossing
                armDetails.SlipLanePedestrianCrossing = ScatsUtils.BytesToStringWithTrailingZero(response, resIndex, 2, out resIndex); // 2 bytes

                //Position of slip lane pedestrian crossing 
                armDetails.PedestrianCrossingPosition = ScatsUtils.WordBytesToInt(response, resIndex, out resIndex); // 2 bytes

                //Lane directions
                uint lds = ScatsUtils.DoubleWordBytesToUint(response, resIndex, out resIndex); // 4 bytes

                // group the directions after three bits each
                LaneDirections laneDirections = new LaneDirections();

                int laneNumber = 1;
                // The 32 direction bits are grouped three to a lane, so the arrow is i % 3. Bits
                // 30 and 31 form an eleventh lane that holds only two bits.
                for (int i = 0; i < 32; i++)
                {
                    if (i > 0 && i % 3 == 0)
                    {
                        armDetails.LaneDirectionsList.Add(laneDirections);
                        laneDirections = new LaneDirections();
                        laneNumber++;
                    }
                    laneDirections.LaneNumber = laneNumber;
                    if (ScatsUtils.BitToBool(lds, i))
                    {
                        laneDirections.Directions.Add((LaneArrow)(i % 3));
                    }
                }
                // Adds the last lane group, which the loop itself never adds.
                armDetails.LaneDirectionsList.Add(laneDirections);

                //Intersection Id of next downstream intersection
                armDetails.NextIntersectionAlongArm = (int)ScatsUtils.BytesToLong(response, resIndex, 3, out resIndex); // 3 bytes

                ArmList.Add(armDetails);
            }
            iResToIncrement = resIndex;
        }
    }
}
