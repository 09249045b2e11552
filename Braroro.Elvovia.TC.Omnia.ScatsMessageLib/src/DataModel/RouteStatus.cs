namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Status of a loaded route, bit 15 of its route word.
  /// </summary>
  public enum RouteStatus
  {
  }
}
