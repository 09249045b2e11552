/*
 * Factory that turns a SiteGraphicsRecordType into a new, empty SiteGraphicsRecord of the matching
 * subclass, covering nine types.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public static class SiteGraphicsRecordTypeExtensions
  {
    /// <summary>
    /// Each call returns a fresh instance. Any type outside the nine cases, including an undefined
    /// number cast to the enum, yields null, so callers must check the result before use.
    /// </summary>
    public static SiteGraphicsRecord NewRecord(this SiteGraphicsRecordType type)
    {
      switch (type)
      {
        case SiteGraphicsRecordType.Location:
          return new SiteGraphicsLocationRecord();
        case SiteGraphicsRecordType.Coordinates:
          return new SiteGraphicsCoordinatesRecord();
        case SiteGraphicsRecordType.Arm:
          return new SiteGraphicsArmRecord();
        case SiteGraphicsRecordType.SignalGroup:
          return new SiteGraphicsSignalGroupRecord();
        case SiteGraphicsRecordType.Phase:
          return new SiteGraphicsPhaseRecord();
        case SiteGraphicsRecordType.Street:
          return new SiteGraphicsStreetRecord();
        case SiteGraphicsRecordType.Detector:
          return new SiteGraphicsDetectorRecord();
        case SiteGraphicsRecordType.DetectorFeeder:
          return new SiteGraphicsDetectorFeederRecord();
        case SiteGraphicsRecordType.RailwayLine:
          return new SiteGraphicsRailwayLineRecord();
        default:
          return null;
      }
    }
  }
}
