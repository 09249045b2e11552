/*
 * Holds the adapter's settings, bound from the "ScatsAdapter" configuration section and read
 * through IScatsAdapterConfig. They cover message broker topics, polling intervals and offsets,
 * feature switches and the nested SCATS protocol settings.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
    /// <summary>
    /// Bound from the "ScatsAdapter" section of the settings.
    /// </summary>
    [ConfigSection("ScatsAdapter")]
    public class ScatsAdapterConfig : IScatsAdapterConfig
    {
        public string OmniaSystemUid { get; set; }
        public List<string> MessageBrokerIncomingTopics { get; set; }
        public string MessageBrokerTopicSendSignalFeedback { get; set; }
        public string MessageBrokerTopicSendDetectorCount { get; set; }
        /// <summary>
        /// SiteStatusAgent publishes alarm collections on this topic and diagnostic status
        /// collections on the next one; a collection it is given is sent with whatever value these
        /// hold.
        /// </summary>
        public string MessageBrokerTopicSendAlarm { get; set; }
        public string MessageBrokerTopicSendDiagnosticStatus { get; set; }
        public string MessageBrokerTopicSendToAssetManager { get; set; }
        public string MessageBrokerTopicSendEmergencyNotification { get; set; }
        public string MessageBrokerTopicSendScatsRequests { get; set; }
        public int AskDateTimeInterval { get; set; }
        public int AskTlcStatusInterval { get; set; }
        public int AskTlcAnagraphicInterval { get; set; }
        public int AskTlcAnagraphicOffset { get; set; }
        public int AskSignalFeedbackInterval { get; set; }
        public bool AutoSendSignalFeedbackRequest { get; set; }
        public bool AutoSendControllerDiagnosticRequest { get; set; }
        public bool AlignActionLists { get; set; }
        public bool AlignIncidentPlans { get; set; }
        public bool DeleteAnagraphic { get; set; }
        public int LogSite { get; set; }
        public bool EnableAssetAlignment { get; set; }
        public bool EnableLiveData { get; set; }
        public bool EnableMeasurementData { get; set; }
        /// <summary>
        /// Nested section. CommandMessageParser reads its UserId for every incident plan request,
        /// so the adapter needs this section present whenever commands are parsed; the version and
        /// link plan offset sit here as well.
        /// </summary>
        public SCATSProtocolSetting SCATSProtocol { get; set; }
        public bool SyncMeasStations { get; set; }
        public List<int> FilterRegions { get; set; }
        public int AskIncidentPlansAnagraphicIntervalMinutes { get; set; }
        public string OmniaDataSource { get; set; }
        /// <summary>
        /// The remaining settings are plain values carried through to the rest of the adapter; none
        /// is read in this class.
        /// </summary>
        public string LogPath { get; set; }
    }
}
