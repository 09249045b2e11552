namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Control mode, bit 1 of the extended region details licence byte.
  /// </summary>
  public enum ExtendedControllerDetailsControlMode
  {
    FixedTimeOnly = 0,
    FixedAndAdaptiveTiming = 1
  }
}
