/*
 * Summary status flags for a site, each covering the alarms or conditions its name lists, plus
 * alarm details, planned lamp status, congestion and stored link mode.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteStatus
  {
    public bool SiOrDaAlarm { get; set; }
    public bool FyOrBoAlarm { get; set; }
    public bool WarningAlarm { get; set; }
    public bool MajorAlarm { get; set; }
    public bool HurryCallOrPoliceMode { get; set; }
    public bool Fallback { get; set; }
    public bool CycleLength_LinkMode_LinkPlan_OffsetPlan_SplitPlan_SubsystemPlanLock { get; set; }
    public bool Dwell { get; set; }
    public SiteAlarmDetails AlarmDetails { get; set; }
    public PlannedLampStatusType PlannedLampStatus { get; set; }
    public bool Congested { get; set; }
    public StoredLinkMode StoredLinkMode { get; set; }
  }
}
