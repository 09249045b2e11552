namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// One bit per phase in a byte: A is bit 0 and H bit 7, as the alternate dwell phases are built.
  /// </summary>
  public enum PhaseBitmask
  {
    A = 0x01,
    B = 0x02,
    C = 0x04,
    D = 0x08,
    E = 0x10,
    F = 0x20,
    G = 0x40,
    H = 0x80
  }
}
