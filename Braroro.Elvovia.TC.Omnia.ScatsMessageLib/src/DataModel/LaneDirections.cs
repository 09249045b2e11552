using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// One lane number with its list of direction arrows. The list starts empty.
    /// </summary>
    public class LaneDirections
    {
        public int LaneNumber { get; set; }

        public List<LaneArrow> Directions { get; set; }

        public LaneDirections()
        {
            this.Directions = new List<LaneArrow>();
        }
    }
}
