namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Codes 0x04, 0x06 and 0x07 have no member.
  /// </summary>
  public enum AlarmRequestType
  {
    DisconnectFromAlarmManager = 0x00,
    ConnectToAlarmManager = 0x01,
    /// <summary>
    /// Marks the last type that concerns all alarms; the types above it name alarm ids.
    /// </summary>
    LastChangedAllAlarms = ConnectToAlarmManager,
    AcknowledgeAlarm = 0x02,
    HideAlarm = 0x03,
    ShowAlarm = 0x05,
    ClearAlarm = 0x08,
    DeleteAlarm = 0x09
  }
}
