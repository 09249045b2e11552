/*
 * Aggregates one site's status, from plan numbers and phase data to flags, subsystem information
 * and cycle lengths.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteStatusData
  {
    public SiteStatusData()
    {
      PhaseStatus = new Dictionary<PhaseStatus, bool>();
      PhaseDemands = new List<Phase>();
      // Initialised to uint.MaxValue, with all 32 bits set rather than zero, so a new instance
      // reports every bit set until a mask is assigned.
      SignalGroupGreenBitmask = uint.MaxValue;
    }

    public ushort SiteId { get; set; }
    public SiteStatus SiteStatus { get; set; }
    public SitePlanNumbers PlanNumbers { get; set; }
    public SiteSpecialFacilities SpecialFacilities { get; set; }
    public SitePhaseData PhaseData { get; set; }
    public SitePhaseTimes PhaseTimes { get; set; }
    public IDictionary<PhaseStatus, bool> PhaseStatus { get; set; }
    public SiteFlagsContent FlagsContent { get; set; }
    public uint SignalGroupGreenBitmask { get; set; }
    /// <summary>
    /// Get-only and created empty, so demands are added to it rather than assigned.
    /// </summary>
    public List<Phase> PhaseDemands { get; }
    public SiteSubsystemInfos Subsystem { get; set; }
    public ushort NominalCycleLength { get; set; }
    public ushort RequiredCycleLength { get; set; }
  }
}
