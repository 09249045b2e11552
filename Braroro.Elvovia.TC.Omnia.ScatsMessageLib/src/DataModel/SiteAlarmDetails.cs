/*
 * Lists a site's alarm types, empty on construction, together with optional detector alarm
 * details.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteAlarmDetails
  {
    public SiteAlarmDetails() => Alarms = new List<AlarmType>();
    public List<AlarmType> Alarms;
    public DetectorAlarms DetectorAlarmsDetails { get; set; }
  }
}
