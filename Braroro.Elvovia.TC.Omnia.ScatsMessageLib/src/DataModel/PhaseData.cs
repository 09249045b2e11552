/*
 * Phase state for a site: current phase, phase interval, and flags for a phase change and a phase
 * stretch.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class PhaseData
  {
    public Phase CurrentPhase { get; set; }
    public PhaseInterval PhaseInterval { get; set; }
    public bool PhaseChangeOccurrence { get; set; }
    public bool StretchPhase { get; set; }
  }
}
