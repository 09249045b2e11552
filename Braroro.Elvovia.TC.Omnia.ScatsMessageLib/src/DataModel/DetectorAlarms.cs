using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Holds alarm values for vehicle detectors and push buttons in two lists. The lists are
    /// created once and can be filled but not replaced. The two max constants do not limit the
    /// lists here.
    /// </summary>
    public class DetectorAlarms
    {
        public const int MaxAlarmFlagForVehicleDetector = 24;

        public const int MaxAlarmFlagForPushButtons = 8;

        public List<ushort> AlarmsForVehicleDetectors { get; }

        public List<ushort> AlarmsForPushButtons { get; }

        public DetectorAlarms()
        {
            this.AlarmsForVehicleDetectors = new List<ushort>();
            this.AlarmsForPushButtons = new List<ushort>();
        }
    }
}
