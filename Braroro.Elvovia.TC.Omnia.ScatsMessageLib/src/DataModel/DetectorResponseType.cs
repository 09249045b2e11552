namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Meaning of a detector count word: a count, 0xFFFE for no data, 0xFFFF or 0x07FF for an alarm.
  /// </summary>
  public enum DetectorResponseType
  {
    CountReceived = 0,
    NoDataReceivedFromController = 1,
    DetectorAlarm = 2
  }
}
