/*
 * Per-site state for route pre-emption: preferred and alternate dwell phases, the region, Xsf
 * settings, timing values and three progress flags (StartProcessed, Started, Finished).
 * AlternateDwellPhases is get-only and created empty, so callers add to it rather than replace it.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
#pragma warning disable 1591
  public class RoutePreEmptionSite
  {
    public RoutePreEmptionSite() => AlternateDwellPhases = new List<PhaseBitmask>();
    public ushort SiteId { get; set; }
    public Phase PreferredDwellPhase { get; set; }
    public List<PhaseBitmask> AlternateDwellPhases { get; }
    public Phase CurrentPhase { get; set; }
    public bool StartProcessed { get; set; }
    public bool Started { get; set; }
    public bool Finished { get; set; }
    public ushort RegionNumber { get; set; }
    public bool XsfEnabled { get; set; }
    public XsfStatus XsfStatus { get; set; }
    public int Delay { get; set; }
    public ushort DwellDuration { get; set; }
    public ushort ElapsedPhaseTime { get; set; }
  }
}
