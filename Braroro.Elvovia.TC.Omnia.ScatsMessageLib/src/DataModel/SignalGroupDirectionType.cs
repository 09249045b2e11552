namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Signal group type, a 3-bit field of the site graphics signal group word.
  /// </summary>
  public enum SignalGroupDirectionType
  {
    Pedestrian = 1,
    Tram = 2
  }
}
