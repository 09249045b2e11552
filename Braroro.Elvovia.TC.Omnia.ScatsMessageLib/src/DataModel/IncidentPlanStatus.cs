namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Seven independent status flags for an incident plan. The first is the plan's own flag; the
    /// other six hold timeout, error and wait flags, one set for the region and one for the central
    /// manager.
    /// </summary>
    public class IncidentPlanStatus
    {
        public bool IncidentPlanStatusFlag { get; set; }
        public bool RegionTimeoutFlag { get; set; }
        public bool RegionErrorFlag { get; set; }
        public bool RegionWaitFlag { get; set; }
        public bool CentralManagerTimeoutFlag { get; set; }
        public bool CentralManagerErrorFlag { get; set; }
        public bool CentralManagerWaitFlag { get; set; }
    }
}
