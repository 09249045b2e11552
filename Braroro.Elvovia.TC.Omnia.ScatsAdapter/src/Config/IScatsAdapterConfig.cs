/*
 * Settings contract the adapter reads: the Omnia system uid, message broker topics, polling
 * intervals and feature switches. The asset agents use OmniaSystemUid both to look assets up in
 * the status map and to stamp every asset they create.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config
{
  public interface IScatsAdapterConfig
  {
    /// <summary>
    /// Part of every AssetExternalKey lookup and set as SystemUid on each created asset.
    /// </summary>
    string OmniaSystemUid { get; set; }
    List<string> MessageBrokerIncomingTopics { get; set; }
    string MessageBrokerTopicSendSignalFeedback { get; set; }
    string MessageBrokerTopicSendDetectorCount { get; set; }
    string MessageBrokerTopicSendAlarm { get; set; }
    string MessageBrokerTopicSendDiagnosticStatus { get; set; }
    string MessageBrokerTopicSendToAssetManager { get; set; }
    string MessageBrokerTopicSendEmergencyNotification { get; set; }
    string MessageBrokerTopicSendScatsRequests { get; }
    int AskDateTimeInterval { get; set; }
    int AskTlcStatusInterval { get; set; }
    int AskTlcAnagraphicInterval { get; set; }
    int AskTlcAnagraphicOffset { get; set; }
    int AskSignalFeedbackInterval { get; set; }
    bool AutoSendSignalFeedbackRequest { get; set; }
    bool AutoSendControllerDiagnosticRequest { get; set; }
    bool AlignActionLists { get; set; }
    bool AlignIncidentPlans { get; set; }
    bool DeleteAnagraphic { get; set; }
    int LogSite { get; set; }
    bool EnableAssetAlignment { get; }
    bool EnableLiveData { get; }
    bool EnableMeasurementData { get; }
    SCATSProtocolSetting SCATSProtocol { get; }
    /// <summary>
    /// When false, the detector agent neither creates measurement station assets nor links
    /// detectors to stations.
    /// </summary>
    bool SyncMeasStations { get; }
    List<int> FilterRegions { get; }
    /// <summary>
    /// The only interval whose unit, minutes, appears in its name.
    /// </summary>
    int AskIncidentPlansAnagraphicIntervalMinutes { get; }
    /// <summary>
    /// Connection string of the OMNIA SQL database.
    /// </summary>
    string OmniaDataSource { get; }
    /// <summary>
    /// Folder of the adapter's own log files and of the files received from SCATS, ending in a path separator.
    /// </summary>
    string LogPath { get; }
  }
}
