namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Detector category, bits 0-2 of a ramp metering station word.
  /// </summary>
  public enum StationDetectorCategory
  {
  }
}
