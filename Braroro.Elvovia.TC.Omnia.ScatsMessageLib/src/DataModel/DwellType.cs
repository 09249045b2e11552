namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Parameter keys of a dwell command. Keys only, never sent.
  /// </summary>
  public enum DwellType
  {
    PREFERRED_DWELL_PHASE = 0,
    ALTERNATE_DWELL_PHASE = 1,
    NO_SKIP = 2,
    DWELL_DURATION = 3,
    PERMANENT_DWELL_DURATION = 4,
    ACTIVE = 5
  }
}
