namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Status byte of a strategic monitor response; the region name and data follow only with
  /// StrategicMonitorData.
  /// </summary>
  public enum StrategicMonitorresponseStatus
  {
    StrategicMonitorData = 0
  }
}
