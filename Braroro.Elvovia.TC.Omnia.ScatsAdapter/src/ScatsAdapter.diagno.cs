/*
 * Handles the SCATS site-status and subsystem-status exchange for the adapter.
 * SendSiteStatusRequest asks for subsystem status for every mapped region. It then sends either a
 * long-lived site-status subscription or a one-off request built from stop commands, and merges
 * that request into the subscription kept in currentSiteStatusRequest. ProcessSiteStatus and
 * ProcessSubsystemStatus parse incoming byte messages. They write per-site state into _dictSites
 * under _lockStatusMemory, and send diagnostics and alarms through siteStatusCommunicator and
 * signal-group states through the message broker. Each read or write of _dictSites takes
 * _lockStatusMemory.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Agents;
    using Config;
    using Microsoft.Extensions.Caching.Distributed;
    using Microsoft.Extensions.Caching.Memory;
    using Microsoft.Extensions.Options;
    using Newtonsoft.Json;
    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.Libs.PubSub;
    using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
    using Braroro.Elvovia.TC.Libs.StatusMap;
    using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
    using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
    using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// With no commands, sends the shared all-sites subscription; with commands, only
        /// StopSiteDiagnostics and StopSignalFeedback entries are used, and any other command types
        /// are ignored.
        /// </summary>
        private void SendSiteStatusRequest(List<Command> commands = null)
        {
            try
            {
                // The lock serialises callers because currentSiteStatusRequest is built lazily and
                // then changed in place by the merge below.
                lock (this.currentSiteStatusRequestLock)
                {
                    SubsystemStatusRequest regions = new SubsystemStatusRequest();
                    // There are no command for region so use all region mapping for include site status update
                    regions.SetRegions(_dictRegions.Keys.ToArray());
                    // This request goes out on every call, before any command filtering, so it is
                    // already sent even when the method later returns early with nothing to add.
                    this.SendScatsRequest(regions);

                    Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser.SiteStatusRequest siteStatusRequest = null;

                    // The subscription is built once and reused; its default data options follow
                    // the two config flags as they stand on this first call.
                    if (currentSiteStatusRequest == null)
                    {
                        this.currentSiteStatusRequest = new Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser.SiteStatusRequest()
                        {
                            RequestType = SiteStatusRequestType.SubscribeToSiteStatus,
                            RequestSubType = SiteStatusRequestSubType.RequestAllSites,
                        };

                        this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SiteStatus);
                        this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.StageCountdownDelta);

                        if (this.config.AutoSendControllerDiagnosticRequest)
                        {
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SignalFaults);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.HardwareAlarm);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.CommError);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.DetectorFaults);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.Speed);
                        }

                        if (this.config.AutoSendSignalFeedbackRequest)
                        {
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SignalGroupState);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SignalGroupAnomalies);
                        }
                    }

                    if (commands == null)
                    {
                        siteStatusRequest = this.currentSiteStatusRequest;
                    }
                    else
                    {
                        // Groups by asset uid so each site gets one request item; e.g.
                        // StopSiteDiagnostics on A, StopSignalFeedback on A and StopSignalFeedback
                        // on B give A:{both types} and B:{StopSignalFeedback}.
                        var groupedCommands = commands
                            .Where(x =>
                            {
                                return x.Type == CommandType.StopSiteDiagnostics ||
                                       x.Type == CommandType.StopSignalFeedback;
                            })
                            .GroupBy(
                                c => c.AssociatedAsset,
                                c => c.Type,
                                (key, g) => new {SiteUid = key, CommandTypes = g.ToList()});

                        // If no command is of a stop type, neither the per-command request nor any
                        // change to the subscription happens.
                        if (!groupedCommands.Any())
                        {
                            return;
                        }

                        siteStatusRequest = new Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser.SiteStatusRequest()
                        {
                            RequestSubType = SiteStatusRequestSubType.RequestSomeSite,
                        };

                        foreach (var command in groupedCommands)
                        {
                            try
                            {
                                // Each failed check skips only this site; the rest of the groups
                                // are still processed.
                                if (command.SiteUid == null)
                                {
                                    Logger.Warn("Site status request cannot be sent: asset uid null");
                                    continue;
                                }

                                // The uid is lowercased before lookup, so mixed-case uids in
                                // commands still resolve to the stored asset.
                                var asset = statusMap.Asset.Get(command.SiteUid.ToLower());
                                if (asset == null)
                                {
                                    Logger.Warn("Site status request cannot be sent: asset not found for uid=" + command.SiteUid);
                                    continue;
                                }

                                if (asset.Type != AssetType.TrafficLightController)
                                {
                                    Logger.Warn($"Stop site signal feedback request cannot be sent: asset is not a traffic light controller for uid={command.SiteUid} ({asset.Type}");
                                    continue;
                                }

                                // The SCATS site id is derived from the asset's external id and is
                                // the key used for merging below.
                                var siteStatusRequestItem = new SiteDataTypes()
                                {
                                    SiteId = asset.ExternalId.GetSiteIdFromExternalId(),
                                };

                                // StageCountdownDelta is always requested; the two command types
                                // each add their own option sets, and a site with both gets all
                                // six options.
                                siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.StageCountdownDelta);
                                if (command.CommandTypes.Contains(CommandType.StopSiteDiagnostics))
                                {
                                    siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.SignalFaults);
                                    siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.CommError);
                                    siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.DetectorFaults);
                                    siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.HardwareAlarm);
                                }

                                if (command.CommandTypes.Contains(CommandType.StopSignalFeedback))
                                {
                                    siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.SignalGroupState);
                                    siteStatusRequestItem.RequestDataOptions.Add(SiteStatusRequestDataOption.SignalGroupAnomalies);
                                }

                                siteStatusRequest.Sites.Add(siteStatusRequestItem);
                            }
                            catch (Exception ex)
                            {
                                // A failure for one site is logged with its uid and the loop moves
                                // on, so one bad asset does not drop the others.
                                Logger.Warn("Site status request cannot be sent for asset uid=" + command.SiteUid + ": " + ex.Message, ex);
                            }
                        }

                        if (siteStatusRequest.Sites.Any())
                        {
                            // Send required site data
                            Dictionary<ushort, Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel.SiteDataTypes> currentStatusRequestDic = this.currentSiteStatusRequest.Sites.ToDictionary(x => x.SiteId, x => x);
                            // Once per-site items are merged in, the subscription is no longer an
                            // all-sites request.
                            this.currentSiteStatusRequest.RequestSubType = SiteStatusRequestSubType.RequestSomeSite;

                            foreach (var site in siteStatusRequest.Sites)
                            {
                                if (!currentStatusRequestDic.ContainsKey(site.SiteId))
                                {
                                    // A new site's item object is shared with the per-command
                                    // request, so later merges into the subscription change that
                                    // same object.
                                    this.currentSiteStatusRequest.Sites.Add(site);
                                    currentStatusRequestDic.Add(site.SiteId, site);
                                }
                                else
                                {
                                    // Options from the new request are merged into the existing
                                    // item, then the item is moved to the end of the list by
                                    // remove and re-add.
                                    currentStatusRequestDic[site.SiteId].RequestDataOptions.AddOrUpdate(site.RequestDataOptions);

                                    var idx = this.currentSiteStatusRequest.Sites.FindIndex(x => x.SiteId == site.SiteId);
                                    this.currentSiteStatusRequest.Sites.RemoveAt(idx);
                                    this.currentSiteStatusRequest.Sites.Add(currentStatusRequestDic[site.SiteId]);
                                }
                            }
                        }
                    }

                    if (siteStatusRequest != null && (commands == null || siteStatusRequest.Sites.Any()))
                    {
                        // Only the per-command request is sent here, and only with a site; the
                        // merged subscription is not resent.
                        this.SendScatsRequest(siteStatusRequest);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the region request or the merge, is only logged, and
                // nothing is retried.
                Logger.Warn("Send start sites status request failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the message against three kinds of response in turn; a message matching none of
        /// them is ignored without logging.
        /// </summary>
        private void ProcessSiteStatus(byte[] message)
        {
            if (SiteStatusAcknowledgeResponse.IsSiteStatusAcknowledge(message))
            {
                Logger.Debug("Site status acknowledge response received");
            }
            else if (SiteStatusDataResponse.IsSiteStatusData(message))
            {
                Logger.Trace("Site status data response received");

                // The full raw message is dumped as hex only at trace level.
                Logger.Trace(BitConverter.ToString(message));

                var siteStatusDataResponse = new Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser.SiteStatusDataResponse();
                // Parsing uses the configured protocol version, so the same bytes may decode
                // differently under another version setting.
                siteStatusDataResponse.MergeFrom(message, config.SCATSProtocol.Version);

                // One timestamp is taken so alarms, diagnostics and signal-group measurements from
                // this message all carry the same receive time.
                var receiveDate = Clock.Now;

                // Alarm and diagnostic building and sending run on the thread pool and are not
                // awaited. They may therefore finish before or after the signal-group send below,
                // and exceptions inside the task are not observed here.
                Task.Run(() =>
                {
                var assetAlarmCollection = this.GetAlarmCollection(siteStatusDataResponse, receiveDate);
                var diagnoseStatus = this.GetDiagnosticStatusCollection(siteStatusDataResponse, receiveDate);

                    if (diagnoseStatus.Items.Any())
                    {
                        // The counters are updated with Interlocked because this code runs on pool
                        // threads concurrently with other messages.
                        System.Threading.Interlocked.Add(ref _counterTlcDiagno, diagnoseStatus.Items.Count);
                        siteStatusCommunicator.Send(diagnoseStatus, null);
                    }

                    if (assetAlarmCollection.Items.Any())
                    {
                        // The alarm counter adds the number of individual alarms across all
                        // assets, not the number of assets.
                        System.Threading.Interlocked.Add(ref _counterTlcAlarm, assetAlarmCollection.Items.SelectMany(ac => ac.Alarms).Count());
                        siteStatusCommunicator.Send(null, assetAlarmCollection);
                    }
                });

                var signalGroupStateMeasurement = GetSignalGroupsStatusMeasurements(siteStatusDataResponse, receiveDate);
                if (signalGroupStateMeasurement.Items.Any())
                {
                    Logger.Trace("Send collected signal groups status to " + this.config.MessageBrokerTopicSendSignalFeedback);
                    Logger.Trace(JsonConvert.SerializeObject(signalGroupStateMeasurement));
                    this.messageBroker.Send(config.MessageBrokerTopicSendSignalFeedback, signalGroupStateMeasurement);
                }
            }
            else if (SiteStatusPhaseChangeResponse.IsSiteStatusPhaseChange(message))
            {
                var siteStatusPhaseChange = new Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser.SiteStatusPhaseChangeResponse();
                siteStatusPhaseChange.MergeFrom(message, config.SCATSProtocol.Version);
                foreach (var phaseChange in siteStatusPhaseChange.SiteStatusPhaseChangeList)
                {
                    // Starts from the site's stored memory; a lamp status outside the four cases
                    // leaves PhaseStatus as it was.
                    var siteStatus = GetSiteStatusMemory(phaseChange.SiteId);
                    switch (phaseChange.LampStatus)
                    {
                        case LampStatus.Amber:
                            // The mapping is Green 0, Red 1, Amber 3, Flashing 4; for example, an
                            // Amber phase change stores 3.
                            siteStatus.PhaseStatus = 3;
                            break;
                        case LampStatus.Red:
                            siteStatus.PhaseStatus = 1;
                            break;
                        case LampStatus.Flashing:
                            siteStatus.PhaseStatus = 4;
                            break;
                        case LampStatus.Green:
                            siteStatus.PhaseStatus = 0;
                            break;
                    }
                    lock (_lockStatusMemory)
                    {
                        // Writes the updated memory back under the lock so readers of _dictSites
                        // see the whole update.
                        _dictSites[phaseChange.SiteId] = siteStatus;
                    }
                    // LogSite of -1 logs every site at Info; otherwise only the configured site id
                    // is raised to Info and the others go to Debug.
                    if (this.config.LogSite == -1 || this.config.LogSite == phaseChange.SiteId)
                    {
                        Logger.Info($"SiteStatusPhaseChange for siteId={phaseChange.SiteId} status={siteStatus.PhaseStatus}");
                    }
                    else
                    {
                        Logger.Debug($"SiteStatusPhaseChange for siteId={phaseChange.SiteId} status={siteStatus.PhaseStatus}");
                    }
                }
            }
        }

        /// <summary>
        /// One state measurement per SignalGroup asset of each site that sent signal group data:
        /// 1 when the group is green, 0 otherwise. Bit 0 of the green mask is signal group 1, the
        /// group number the SignalGroupAgent keeps in the asset's ProgressId.
        /// </summary>
        private MeasurementCollection GetSignalGroupsStatusMeasurements(SiteStatusDataResponse response, DateTime receiveDate)
        {
            // Sites are processed in response order, and a site with no found controller or no
            // matching groups adds no measurements.
            List<Measurement> measurements = new List<Measurement>();
            foreach (var site in response.SiteStatusDataList)
            {
                // The mask keeps all bits set until the site sends its signal group data.
                if (site.SignalGroupGreenBitmask == uint.MaxValue)
                    continue;
                // The last receive time of signal-group data is recorded per site id, even if the
                // controller asset is not found below.
                _signalGroupDataDictionary[site.SiteId] = receiveDate;

                var siteExternalId = ScatsUtils.GetSiteExternalId(site.SiteId);
                // The controller is looked up by its external id, the configured system uid and
                // the TrafficLightController type.
                var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.OmniaSystemUid, AssetType.TrafficLightController));
                if (siteAsset?.Uid == null)
                {
                    Logger.Debug($"Signal group status cannot be sent: asset not found for ExternalId={siteExternalId}");
                    continue;
                }

                // Every SignalGroup asset is scanned for each site, keeping those associated with
                // this controller's uid.
                foreach (var signalGroup in statusMap.Asset.GetAll(AssetType.SignalGroup).Where(d => d.IsAssociated("TrafficLightController", siteAsset.Uid)))
                {
                    // ProgressId must parse as an integer from 1 to 32, the bit width of the uint
                    // mask; e.g. ProgressId "5" reads bit index 4, and a missing, non-numeric or
                    // out-of-range value skips that group.
                    if (!int.TryParse(signalGroup.GetParameter("ProgressId")?.ToString(), out int number) || number < 1 || number > 32)
                        continue;
                    measurements.Add(new Measurement
                    {
                        Type = MeasurementType.SignalGroupState,
                        DataType = MeasurementDataType.Float,
                        MeasurementTime = receiveDate,
                        AssociatedAsset = signalGroup.Uid,
                        Samples = new List<Sample> { new Sample { Time = receiveDate, Value = ScatsUtils.BitToBool(site.SignalGroupGreenBitmask, number - 1) ? 1 : 0 } }
                    });
                }
            }
            // The collection may be empty; the caller sends it only when it has items.
            return new MeasurementCollection(measurements);
        }

        private void ProcessSubsystemStatus(byte[] message)
        {
            // The link plan offset from config is passed to the parser along with the raw bytes.
            var subsystemStatusResponse = new SubsystemStatusResponse(message, (byte)this.config.SCATSProtocol.LinkPlanOffset);
            subsystemStatusResponse.MergeFrom(message, config.SCATSProtocol.Version);
            // Only data responses update site state; other subtypes are parsed and then dropped.
            if (subsystemStatusResponse.subtype == SubsystemStatusResponse.SubType.Data)
            {
                if (_dictSites != null)
                {
                    List<KeyValuePair<int, SiteStatusMemory>> sites = null;
                    lock (_lockStatusMemory)
                    {
                        // The matching sites are copied to a list inside the lock so the per-site
                        // updates below can run without holding it for the whole loop.
                        sites = _dictSites.Where(s =>
                            s.Value.Region == subsystemStatusResponse.RegionNumber &&
                            s.Value.SubSystemNumber == subsystemStatusResponse.SubsystemNumber)?.ToList();
                    }
                    if (sites != null)
                    {
                        foreach (var item in sites)
                        {
                            // Each site in the region and subsystem receives the same
                            // subsystem-level plan, link, cycle and saturation values.
                            var siteStatus = GetSiteStatusMemory(item.Key);
                            siteStatus.HasSubSystemStatusData = true;
                            siteStatus.ActiveSubsystemPlan = subsystemStatusResponse.ActiveSubsystemPlan;
                            siteStatus.ActiveSubsystemPlanLock = subsystemStatusResponse.ActiveSubsystemPlanLockFlag;
                            siteStatus.ActiveSubsystemPlanTrim = subsystemStatusResponse.ActiveSubsystemPlanTrimFlag;
                            siteStatus.ActiveLinkPlan = subsystemStatusResponse.ActiveLinkPlan;
                            siteStatus.ActiveLinkPlanLock = subsystemStatusResponse.ActiveLinkPlanLockFlag;
                            siteStatus.ActiveLinkPlanTrim = subsystemStatusResponse.ActiveLinkPlanTrimFlag;
                            siteStatus.DegreeOfSaturation = subsystemStatusResponse.DegreeOfSaturation;
                            // Degree of saturation is written to the file log under the SATURATION
                            // tag once per site, so one subsystem message writes one line per
                            // matching site.
                            FileLogger.Write($"{item.Key}->{subsystemStatusResponse.DegreeOfSaturation}", "SATURATION");
                            siteStatus.MarriageDivorce = subsystemStatusResponse.MarriageDivorce;
                            siteStatus.MarriageDivorceLock = subsystemStatusResponse.MarriageDivorceLock;
                            siteStatus.MarriageDivorceTrim = subsystemStatusResponse.MarriageDivorceTrim;
                            siteStatus.ActiveCycleLength = subsystemStatusResponse.ActiveCycleLength;
                            siteStatus.RequiredCycleLength = subsystemStatusResponse.RequiredCycleLength;
                            siteStatus.ActiveCycleLengthLock = subsystemStatusResponse.ActiveCycleLengthLockFlag;
                            siteStatus.ActiveCycleLengthTrim = subsystemStatusResponse.ActiveCycleLengthTrimFlag;
                            siteStatus.Link = subsystemStatusResponse.Link;
                            lock (_lockStatusMemory)
                            {
                                // Each site's memory is written back under the lock separately, so
                                // a reader may see some sites of the subsystem updated and others
                                // not yet.
                                _dictSites[item.Key] = siteStatus;
                            }

                            // The raw message is logged at Info only for all sites (LogSite -1) or
                            // the configured site; otherwise nothing is logged here.
                            if (config.LogSite == -1 || config.LogSite == item.Key)
                            {
                                Logger.Info(
                                    $"Received SubsystemStatusResponse for site {item.Key} - data: {BitConverter.ToString(message)}");
                            }
                        }
                    }
                }
            }
        }
    }
}
