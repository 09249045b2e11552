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

    public enum AssetCategoryType
    {
        Device,
        DeviceController,
        Scats,
    }

    /// <summary>A parameter of an asset.</summary>
    public class AssetParameter
    {
        public AssetParameter()
        {
        }

        public AssetParameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class Asset
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public string ExternalId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string DeviceType { get; set; }
        public string SystemUid { get; set; }
        public AssetCategoryType Category { get; set; }
        public AssetType Type { get; set; }
        public DateTime LastUpdate { get; set; }
        public List<AssetParameter> Parameters { get; set; } = new List<AssetParameter>();
        /// <summary>Uids of associated assets by association key (such as "TrafficLightController").</summary>
        public Dictionary<string, List<string>> AssociatedAssets { get; set; } = new Dictionary<string, List<string>>();

        public override string ToString() => $"{Type} {ExternalId} uid={Uid} code={Code} \"{Description}\" {DeviceType}";
    }

    public static class AssetExtensions
    {
        public static void AddOrUpdateParameter(this Asset asset, string key, object value)
        {
            asset.Parameters ??= new List<AssetParameter>();
            var parameter = asset.Parameters.FirstOrDefault(p => p.Key == key);
            if (parameter == null)
            {
                asset.Parameters.Add(new AssetParameter(key, value));
            }
            else
            {
                parameter.Value = value;
            }
        }

        public static void AddOrUpdateParameters(this Asset asset, params (string, object)[] parameters)
        {
            foreach (var (key, value) in parameters)
            {
                asset.AddOrUpdateParameter(key, value);
            }
        }

        public static void RemoveParameter(this Asset asset, string key) => asset.Parameters?.RemoveAll(p => p.Key == key);

        /// <summary>The value of the parameter, or null when the asset has none of that key.</summary>
        public static object GetParameter(this Asset asset, string key) => asset.Parameters?.FirstOrDefault(p => p.Key == key)?.Value;

        public static void AddAssociatedAsset(this Asset asset, string key, string uid)
        {
            asset.AssociatedAssets ??= new Dictionary<string, List<string>>();
            if (!asset.AssociatedAssets.TryGetValue(key, out var uids))
            {
                asset.AssociatedAssets[key] = uids = new List<string>();
            }
            if (!uids.Contains(uid))
            {
                uids.Add(uid);
            }
        }

        public static bool IsAssociated(this Asset asset, string key, string uid) =>
            asset.AssociatedAssets != null && asset.AssociatedAssets.TryGetValue(key, out var uids) && uids.Contains(uid);

        public static void SetAssociatedAssets(this Asset asset, string key, IEnumerable<string> uids)
        {
            asset.AssociatedAssets ??= new Dictionary<string, List<string>>();
            asset.AssociatedAssets[key] = uids.ToList();
        }
    }

    /// <summary>Finds an asset by what the system it comes from calls it.</summary>
    public class AssetExternalKey
    {
        public AssetExternalKey(string externalId, string systemUid, AssetType type)
        {
            ExternalId = externalId;
            SystemUid = systemUid;
            Type = type;
        }

        public string ExternalId { get; }
        public string SystemUid { get; }
        public AssetType Type { get; }
    }

    public class AssetCollection
    {
        public AssetCollection()
        {
        }

        public AssetCollection(IEnumerable<Asset> assets)
        {
            Items = assets.ToList();
        }

        public List<Asset> Items { get; set; } = new List<Asset>();
    }

    public enum RequestType
    {
        Add,
        Update,
        Delete,
    }

    /// <summary>A request to the asset manager.</summary>
    public class Request
    {
        public string Uid { get; set; }
        public RequestType Type { get; set; }
        public AssetCollection Content { get; set; }
    }

    public enum ResponseStatusType
    {
        RespAccepted,
        RespRejected,
    }

    /// <summary>The asset manager's answer to the Request of the same Uid.</summary>
    public class Response
    {
        public string Uid { get; set; }
        public ResponseStatusType Status { get; set; }
        public AssetCollection Content { get; set; }
    }

    public enum CommandType
    {
        IncidentPlan,
        StartSiteSignalFeedbackRequest,
        StopSiteSignalFeedbackRequest,
        StopSiteDiagnostics,
        StopSignalFeedback,
    }

    /// <summary>A command of an OMNIA service to the adapter.</summary>
    public class Command
    {
        public string UId { get; set; }
        public string Id { get; set; }
        public CommandType Type { get; set; }
        public string AssociatedAsset { get; set; }
        public string AssociatedSystem { get; set; }
        public string Owner { get; set; }
        public DateTime StartTime { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class EmergencyNotification
    {
        public string AssociatedAsset { get; set; }
        public string AssociatedSystem { get; set; }
        public DateTime StatusTime { get; set; }
        public int Action { get; set; }
    }

    public enum WellKnownParameterKeyType
    {
        OPERATING_MODE,
        SCATS_ACTIVE_SPLIT_PLAN,
        SCATS_ACTIVE_OFFSET_PLAN,
        SCATS_DWELL,
        SCATS_ACTIVE_SUBSYSTEM_PLAN,
        SCATS_ACTIVE_SUBSYSTEM_PLAN_LOCK,
        SCATS_ACTIVE_SUBSYSTEM_PLAN_TRIM,
        SCATS_ACTIVE_LINK_PLAN,
        SCATS_ACTIVE_LINK_PLAN_LOCK,
        SCATS_ACTIVE_LINK_PLAN_TRIM,
        SCATS_MARRIAGE_DIVORCE,
        SCATS_MARRIAGE_DIVORCE_LOCK,
        SCATS_MARRIAGE_DIVORCE_TRIM,
        SCATS_DEGREE_OF_SATURATION,
        SCATS_ACTIVE_CYCLE_LENGTH,
        SCATS_ACTIVE_CYCLE_LENGTH_LOCK,
        SCATS_ACTIVE_CYCLE_LENGTH_TRIM,
        SCATS_REQUIRED_CYCLE_LENGTH,
        SCATS_LINK,
        SCATS_PHASE_DWELL,
    }

    /// <summary>
    /// Controller status. The adapter also casts the stored phase status to it (lamps Green 0, Red 1,
    /// Amber 3, Flashing 4), so the values follow that scale; Red has no status of its own.
    /// </summary>
    public enum WellKnownTrafficLightControllerStatusType
    {
        NORMAL = 0,
        NO_SOURCE_POWER_IS_AVAILABLE = 2,
        AMBER_FLASHING_OFF = 3,
        AMBER_FLASHING_ON = 4,
    }

    public enum WellKnownTrafficLightControllerOperativeModeType
    {
        UNDEFINED,
        NON_SYNCHRONIZED_OPERATIVE_MODE,
        SYNCHRONIZED_LOCAL_MODE,
        SYNCHRONIZED_REMOTE_MODE,
        MASTER_MODE,
        EMERGENCY_VEHICLE,
        INTERVENTION,
    }

    public enum WellKnownTrafficDetectorStatusType
    {
        NORMAL,
        CALL,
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
        /// <summary>A signal group's state: 1 green, 0 not green.</summary>
        SignalGroupState,
        /// <summary>A detector's vehicle count.</summary>
        DetectorCount,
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
