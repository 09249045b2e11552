namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Phase interval, a 3-bit field (0 to 7) of the phase data; no value has a name.
  /// </summary>
  public enum PhaseInterval
  {
  }
}
