/*
 * A site's current phase, its interval, and the time elapsed in it.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SitePhaseData
  {
    public ushort ElapsedPhaseTime { get; set; }
    public PhaseInterval CurrentPhaseInterval { get; set; }
    public Phase CurrentPhase { get; set; }
  }
}
