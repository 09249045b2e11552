namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Bit masks of the Z flag byte of the site flags content; every member is tested against the
  /// byte.
  /// </summary>
  public enum Zflag
  {
    Z1 = 0x01,
    Z2 = 0x02,
    Z3 = 0x04,
    Z4 = 0x08,
    Z5 = 0x10,
    Z6 = 0x20,
    Z7 = 0x40,
    Z8 = 0x80
  }
}
