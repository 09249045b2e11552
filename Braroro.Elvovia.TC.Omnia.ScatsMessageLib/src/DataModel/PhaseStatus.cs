namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Bit masks of the phase status word of site status data; every member is tested against the
  /// word.
  /// </summary>
  public enum PhaseStatus
  {
    IN_PHASE_DWELL = 0x0001
  }
}
