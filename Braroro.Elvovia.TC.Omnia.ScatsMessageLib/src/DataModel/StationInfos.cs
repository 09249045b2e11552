using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
/// <summary>
/// Class describes <c ref="StationDetector" /> collections for which it models the ramp / station
/// </summary>
  public class StationInfos
  {
    /// <summary>
    /// Detector list is get-only and starts empty.
    /// </summary>
    public StationInfos() => Detectors = new List<StationDetector>();
    /// <summary>
    /// Detectors grouped by category for one ramp.
    /// </summary>
    public StationDetectorCategory DetectorCategory { get; set; }
    public ushort RampNumber { get; set; }
    public ushort RampControllerSiteId { get; set; }
    public List<StationDetector> Detectors { get; }
  }
}
