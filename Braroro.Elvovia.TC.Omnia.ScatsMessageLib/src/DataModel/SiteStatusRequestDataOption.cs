namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Data options of a site status request, one bit each of a 16-bit word; several options are
  /// ORed.
  /// </summary>
  public enum SiteStatusRequestDataOption
  {
    StatusMessage = 0x0001,
    StageGapRequest = 0x0002,
    EmergencyStatusDataRequest = 0x0004,
    SystemAttributesRequest = 0x0008,
    CapacityRequest = 0x0010,
    SatCallStatusRequest = 0x0020,
    VitalDataRequest = 0x0040,
    SiteStatus = 0x0080,
    StageCountdownDelta = 0x0100,
    SignalFaults = 0x0200,
    HardwareAlarm = 0x0400,
    CommError = 0x0800,
    DetectorFaults = 0x1000,
    Speed = 0x2000,
    SignalGroupState = 0x4000,
    SignalGroupAnomalies = 0x8000
  }
}
