namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Phase in 3 bits: 0 is no phase, 1 to 7 are phases A to G. Names are parsed from upper-case
  /// letters.
  /// </summary>
  public enum Phase
  {
    NONE = 0,
    A = 1,
    B = 2,
    C = 3,
    D = 4,
    E = 5,
    F = 6,
    G = 7
  }
}
