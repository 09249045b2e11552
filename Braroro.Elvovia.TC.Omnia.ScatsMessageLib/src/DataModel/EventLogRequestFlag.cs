namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Bits of the event log request flag byte; bit 7 is set whenever any flag is, and bit 4 goes
  /// with an alarm filter.
  /// </summary>
  public enum EventLogRequestFlag
  {
    AlarmTypeFlag = 0x10
  }
}
