namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Status byte of a site graphics response; records follow only when it is OK.
  /// </summary>
  public enum SiteGraphicsResponseStatus
  {
    OK = 0
  }
}
