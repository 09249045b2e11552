/*
 * Time remaining in the current phase and the phase that follows.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SitePhaseTimes
  {
    public int RemainingPhaseTime { get; set; }
    public Phase NextPhase { get; set; }
  }
}
