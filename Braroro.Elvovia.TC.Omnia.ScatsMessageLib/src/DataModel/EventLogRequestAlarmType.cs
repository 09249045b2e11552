namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// How an event log alarm filter is sent: one alarm type byte, or 255 followed by an extended
  /// alarm type word.
  /// </summary>
  public enum EventLogRequestAlarmType
  {
    AllAlarms = 0,
    ExtendedAlarmTypeAllocatedByRta = 1
  }
}
