namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Status byte of a dwell response.
  /// </summary>
  public enum DwellresponseStatus
  {
  }
}
