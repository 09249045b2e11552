// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.DataModels (not served by any registry):
// the data classes and enums the project uses, with the members it uses. They travel over the message
// broker as JSON, so each has public properties and a parameterless constructor.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    /// <summary>Asset types; a member's name is also its agent's registration name and association key.</summary>
    public enum AssetType
    {
        TrafficLightController,
        SignalGroup,
        Phase,
        TrafficDetector,
        TrafficMeasurementStation,
    }

    public class Parameter
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class Alarm
    {
        public string Uid { get; set; }
        public string AssociatedAsset { get; set; }
        public string ExternalId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    /// <summary>The alarms of one asset.</summary>
    public class AssetAlarms
    {
        public string AssociatedAsset { get; set; }
        public List<Alarm> Alarms { get; set; } = new List<Alarm>();
    }

    /// <summary>Alarms grouped per asset, in the order their assets first appear.</summary>
    public class AlarmCollection
    {
        public List<AssetAlarms> Items { get; set; } = new List<AssetAlarms>();

        public AlarmCollection()
        {
        }

        public AlarmCollection(List<Alarm> alarms)
        {
            Items = alarms.GroupBy(a => a.AssociatedAsset)
                .Select(g => new AssetAlarms { AssociatedAsset = g.Key, Alarms = g.ToList() })
                .ToList();
        }
    }

    public class DiagnosticStatus
    {
        public string AssociatedAsset { get; set; }
        public DateTime StatusTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int Status { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class DiagnosticStatusCollection
    {
        public List<DiagnosticStatus> Items { get; set; } = new List<DiagnosticStatus>();
    }

    public enum MeasurementType
    {
        TrafficControllerImpactStatus,
    }

    public enum MeasurementDataType
    {
        Float,
    }

    public class Sample
    {
        public DateTime Time { get; set; }
        public object Value { get; set; }
    }

    public class Measurement
    {
        public MeasurementType Type { get; set; }
        public MeasurementDataType DataType { get; set; }
        public DateTime MeasurementTime { get; set; }
        public string AssociatedAsset { get; set; }
        public List<Sample> Samples { get; set; }
    }

    public class MeasurementCollection
    {
        public List<Measurement> Items { get; set; } = new List<Measurement>();

        public MeasurementCollection()
        {
        }

        public MeasurementCollection(IEnumerable<Measurement> measurements)
        {
            Items = measurements.ToList();
        }
    }
}
