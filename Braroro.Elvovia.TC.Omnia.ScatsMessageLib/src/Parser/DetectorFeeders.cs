/*
 * Holds a detector feeder number with its polylines; the list starts empty, not null, so callers
 * can add to it directly.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class DetectorFeeders
    {
        public int DetectorFeederNumber { get; set; }
        public List<Polyline> Feeders { get; set; } = new List<Polyline>();
    }
}
