namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Congestion index byte of one site in a congestion index response.
  /// </summary>
  public enum SiteCongestionIndex
  {
  }
}
