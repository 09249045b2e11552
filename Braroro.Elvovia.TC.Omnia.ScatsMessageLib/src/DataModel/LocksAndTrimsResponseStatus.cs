namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Status byte of a locks-and-trims response.
  /// </summary>
  public enum LocksAndTrimsResponseStatus
  {
  }
}
