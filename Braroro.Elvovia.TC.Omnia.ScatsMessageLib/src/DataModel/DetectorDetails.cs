namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Places one detector by arm, lane and position numbers.
    /// </summary>
    public class DetectorDetails
    {
        public int DetectorNumber { get; set; }

        public int ArmNumber { get; set; }

        public int LaneNumber { get; set; }

        public int DetectorPosition { get; set; }
    }
}
