namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Kind of signal group; its lower-case name goes into the signal group external id.
  /// </summary>
  public enum SignalGroupType
  {
    Primary = 0,
    Vehicular = 1,
    Pedestrian = 2,
    Tram = 3
  }
}
