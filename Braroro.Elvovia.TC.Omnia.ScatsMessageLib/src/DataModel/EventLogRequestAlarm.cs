namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Pairs an event log request alarm type with a ushort value.
    /// </summary>
    public class EventLogRequestAlarm
    {
        public EventLogRequestAlarmType RequestAlarmType { get; set; }

        public ushort AlarmTypeValue { get; set; }
    }
}
