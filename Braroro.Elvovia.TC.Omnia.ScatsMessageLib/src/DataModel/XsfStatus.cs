namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// XSF status, the 3 low bits of the XSF byte of a route pre-emption site.
  /// </summary>
  public enum XsfStatus
  {
  }
}
