/*
 * Per-site memory of received data and last known state. Boolean flags record which kinds of data
 * have arrived, and the other public fields hold values such as plans, locks, trims, cycle lengths
 * and descriptions.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteStatusMemory
  {
    public SiteStatusMemory()
    {
    }

    public bool HasReceivedControllerDetails;
    public bool HasReceivedSiteData;
    public bool HasReceivedRegionDetails;
    public bool HasReceivedSiteGraphicsData;
    public bool HasSubSystemStatusData;
    /// <summary>
    /// True only after controller details, site data, region details and site graphics have all
    /// been received; HasSubSystemStatusData is not part of this check.
    /// </summary>
    public bool IsReadyForDataAlignment => HasReceivedControllerDetails && HasReceivedSiteData && HasReceivedRegionDetails && HasReceivedSiteGraphicsData;
    public int OperativeMode;
    /// <summary>
    /// Status and PhaseStatus start at -1, unlike the other int fields, which start at 0.
    /// </summary>
    public int Status = -1;
    public bool FullDataAlignmentDone;
    public int PhaseStatus = -1;
    public int Region;
    public int SubSystemNumber;
    public bool Dwell;
    public Phase PhaseDwell;
    public int RequestedActionList;
    public bool Nocoms;
    public byte[] SiteGraphics;
    public int SplitPlanNumber;
    public int OffsetPlanNumber;
    public int ActiveSubsystemPlan;
    public bool ActiveSubsystemPlanTrim;
    public bool ActiveSubsystemPlanLock;
    public int ActiveLinkPlan;
    public bool ActiveLinkPlanTrim;
    public bool ActiveLinkPlanLock;
    public int MarriageDivorce;
    public bool MarriageDivorceLock;
    public bool MarriageDivorceTrim;
    public byte DegreeOfSaturation;
    public int ActiveCycleLength;
    public bool ActiveCycleLengthTrim;
    public bool ActiveCycleLengthLock;
    public ushort RequiredCycleLength;
    public ushort NominalCycleLength;
    public string Link;
    public string IntersectionDescription;
    public string TlcDescription;
    public TlcType TlcType;
  }
}
