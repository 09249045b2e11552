namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Subtype in the high nibble of the site status request flag byte (0 to 15).
  /// </summary>
  public enum SiteStatusRequestSubType
  {
    TLC_Normal = 0,
    RequestAllSites = 1,
    RequestSomeSite = 2
  }
}
