namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Type byte that starts each site graphics record. Every record body starts its entries at a
  /// byte of 0x3F or more (offset 63) or at a phase letter, so the type bytes stay below 0x20 and
  /// never look like a body byte.
  /// </summary>
  public enum SiteGraphicsRecordType
  {
    Location = 1,
    Coordinates = 2,
    Arm = 3,
    SignalGroup = 4,
    Phase = 5,
    Street = 6,
    Detector = 7,
    DetectorFeeder = 8,
    RailwayLine = 9
  }
}
