namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Licence bits of the region details licence word, as the extended region details lists them:
  /// bit 2 VaxCMS, bit 3 Optis (DIDO), bit 4 ANTTS. Every member is tested against the word.
  /// </summary>
  public enum LicenceOption
  {
    VaxCms = 0x0004,
    Dido = 0x0008,
    Antts = 0x0010
  }
}
