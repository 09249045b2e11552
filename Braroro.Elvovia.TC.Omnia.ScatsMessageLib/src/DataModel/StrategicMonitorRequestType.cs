namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Request type of a strategic monitor request; it shares one byte with the SendingDataMode bits.
  /// </summary>
  public enum StrategicMonitorRequestType
  {
  }
}
