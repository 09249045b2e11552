namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Pairs a degree of saturation index with a flow ratio index.
    /// </summary>
    public class DetectorCongestionIndex
    {
        public DegreeOfSaturationIndex DegreeOfSaturationIndex { get; set; }

        public FlowRatioIndex FlowRatioIndex { get; set; }
    }
}
