namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Stored link mode, bits 14-15 of the site status word.
  /// </summary>
  public enum StoredLinkMode
  {
    None = 0,
    Local = 1,
    Remote = 2,
    RemoteTightClose = 3
  }
}
