namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
/// <summary>
/// Class describes one of the detectors attached to a station, in terms of their associated metrics of interest
/// </summary>
  public class StationDetector
  {
    /// <summary>
    /// Occupancy and count as reported for the detector.
    /// </summary>
    public ushort Occupancy { get; set; }
    public ushort Count { get; set; }
    /// <summary>
    /// Set when the detector is reported faulty.
    /// </summary>
    public bool IsFaulty { get; set; }
  }
}
