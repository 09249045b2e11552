namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Offset selection in bits 6-7 of the link plan byte; parsed from upper-case text. Bit 7 selects
  /// the starting offset, as in the link arm byte of the subsystem status.
  /// </summary>
  public enum LinkPlanOffsetSelection
  {
    FINISHING = 0,
    FIXED = 1,
    STARTING = 2
  }
}
