/*
 * Holds the layout of one intersection arm: street index, angle, offset, lane configuration,
 * crossing and median details, exits, the next intersection along the arm, and per-lane direction
 * arrows. The string-typed fields are stored exactly as given, and no value is range-checked here.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class ArmDetails
    {
        public int ArmNumber { get; set; }

        public int StreetNameIndex { get; set; }

        public int AngleOfArm { get; set; }

        public int Offset { get; set; }

        public int LaneConfiguration { get; set; }

        public string PedestrianType { get; set; }

        public string MedianType { get; set; }

        public string Break { get; set; }

        public int Side1 { get; set; }

        public int Side2 { get; set; }

        public int Entry { get; set; }

        public int Exit { get; set; }

        public int ExitArm { get; set; }

        public string SlipLanePedestrianCrossing { get; set; }

        public int PedestrianCrossingPosition { get; set; }

        public List<LaneDirections> LaneDirectionsList { get; set; }

        public int NextIntersectionAlongArm { get; set; }

        /// <summary>
        /// Creates the lane list up front so callers can Add lane entries without checking for null
        /// first.
        /// </summary>
        public ArmDetails()
        {
            this.LaneDirectionsList = new List<LaneDirections>();
        }
    }
}
