namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Status byte of one site in a green window response.
  /// </summary>
  public enum SiteGreenWindowStatus
  {
  }
}
