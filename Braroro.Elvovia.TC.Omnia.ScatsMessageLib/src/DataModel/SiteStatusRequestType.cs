namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Low bits of the site status request flag byte; bits 1 and 2 are the option flags and the
  /// subtype starts at bit 4, so the type takes bit 0.
  /// </summary>
  public enum SiteStatusRequestType
  {
    SubscribeToSiteStatus = 0,
    NormalTLC = 1
  }
}
