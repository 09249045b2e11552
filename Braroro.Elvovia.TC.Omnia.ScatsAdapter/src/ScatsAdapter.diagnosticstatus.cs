/*
 * Turns parsed SCATS replies into diagnostic statuses, emergency notifications and detector
 * measurements for assets found in the status map. GetDiagnosticStatusCollection walks the sites
 * of a site status reply and looks up each site's traffic light controller asset. It raises a
 * dwell notification whenever the site's dwell phase changes and builds one DiagnosticStatus from
 * the reply merged with per-site memory. That memory comes from GetSiteStatusMemory and is written
 * back into _dictSites under _lockStatusMemory, so values from earlier replies (phase status,
 * no-comms flag, sub-system plan data) carry into later ones. ProcessDetectorCount parses a
 * detector count reply, sends the detector diagnostics built by
 * GetDetectorsDiagnosticStatusCollection and, when enabled, publishes the counts as measurements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Parameter = Braroro.Elvovia.TC.Libs.DataModels.Parameter;
using ScatsParser = Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// Builds at most one status per site: a site needs a known controller asset with a Uid and
        /// a non-null SiteStatus to contribute. A site whose reply has PhaseData but no SiteStatus
        /// can still raise a dwell notification while adding nothing to the collection. receiveDate
        /// becomes StatusTime, while LastUpdateTime is read from the clock when each status is
        /// built.
        /// </summary>
        private DiagnosticStatusCollection GetDiagnosticStatusCollection(ScatsParser.SiteStatusDataResponse response, DateTime receiveDate)
        {
            DiagnosticStatusCollection diagnoCollection = new DiagnosticStatusCollection();
            // Items starts as an empty list, so an empty SiteStatusDataList returns a collection
            // with zero items rather than a null list.
            diagnoCollection.Items = new List<DiagnosticStatus>();

            foreach (SiteStatusData site in response.SiteStatusDataList)
            {
                // Each site is wrapped on its own: an exception is logged with the site id, the
                // loop moves to the next site, and statuses already added stay in the result.
                try
                {
                    string deviceExternalId = ScatsUtils.GetSiteExternalId(site.SiteId);
                    // The lookup key combines the external id, the configured Omnia system uid and
                    // the controller asset type, so a detector or another system's asset with the
                    // same external id is never matched here.
                    Asset deviceAsset = statusMap.Asset.Get(new AssetExternalKey(deviceExternalId, config.OmniaSystemUid, AssetType.TrafficLightController));
                    // A found asset without a Uid is treated as missing, because both the
                    // notification and the status need it as AssociatedAsset.
                    if (deviceAsset == null || deviceAsset.Uid == null)
                    {
                        Logger.Debug($"Diagnostic status cannot be sent: asset not found for ExternalId={deviceExternalId}");
                        continue;
                    }

                    // Use of last memory
                    SiteStatusMemory ssm = GetSiteStatusMemory(site.SiteId);

                    //
                    // Evaluate Dwell
                    //
                    if (site.PhaseData != null && deviceAsset != null)
                    {
                        // The reported current phase is the dwell candidate; whether it actually
                        // dwells is decided from the phase status bits below.
                        Phase phase = site.PhaseData.CurrentPhase;
                        // With no phase status bits or a current phase of NONE, nothing is
                        // compared, the remembered PhaseDwell is left as it was and no
                        // notification is sent.
                        if (site.PhaseStatus != null && phase != Phase.NONE)
                        {
                            // A current phase that is not dwelling counts as NONE, so leaving
                            // dwell shows up as a change back to NONE.
                            if(!site.PhaseStatus[PhaseStatus.IN_PHASE_DWELL])
                            {
                                phase = Phase.NONE;
                            }

                            // Notifies only on a change against the remembered PhaseDwell.
                            // Example: memory holds NONE and the reply shows phase P dwelling, so
                            // P is notified and remembered. A later reply with P still dwelling
                            // sends nothing. Once the dwell bit clears, NONE is notified.
                            if (ssm.PhaseDwell != phase)
                            {
                                // A LogSite of -1 logs every site; any other value limits these
                                // info logs to the site with that id. The same test guards every
                                // log of this kind below.
                                if (config.LogSite == -1 || config.LogSite == site.SiteId)
                                {
                                    Logger.Info($"Site {site.SiteId} notify dwell {phase}");
                                }

                                // PhaseDwell is updated in memory before the notification is sent;
                                // it also feeds the SCATS_PHASE_DWELL parameter added further
                                // down.
                                ssm.PhaseDwell = phase;

                                // Dwell notication
                                EmergencyNotification dwellNotification = new EmergencyNotification
                                {
                                    AssociatedAsset = deviceAsset.Uid,
                                    AssociatedSystem = config.OmniaSystemUid,
                                    StatusTime = Libs.Abstractions.Clock.Now,
                                    Action = (int)phase
                                };
                                // Sent at once on the broker, independent of the returned
                                // collection. Action carries the phase's integer enum value, and
                                // StatusTime uses the current clock rather than receiveDate.
                                NotifyEmergency(dwellNotification);
                            }
                        }
                    }

                    //
                    // Diagnostic Status
                    //
                    if (site.SiteStatus != null)
                    {
                        // These defaults survive when neither the lamp mapping, the alarms nor the
                        // mode switches below assign a value.
                        WellKnownTrafficLightControllerStatusType status = WellKnownTrafficLightControllerStatusType.NORMAL;
                        WellKnownTrafficLightControllerOperativeModeType operativeMode = WellKnownTrafficLightControllerOperativeModeType.UNDEFINED;

                        // Set to dwell flag to send dwell as well
                        ssm.Dwell = site.SiteStatus.Dwell;

                        // Planned lamp values not listed keep NORMAL. Example: Green maps to
                        // AMBER_FLASHING_OFF, but an SY alarm checked below would turn it back to
                        // NORMAL.
                        switch (site.SiteStatus.PlannedLampStatus)
                        {
                            case PlannedLampStatusType.Green:
                                status = WellKnownTrafficLightControllerStatusType.AMBER_FLASHING_OFF;
                                break;
                            case PlannedLampStatusType.Amber:
                                status = WellKnownTrafficLightControllerStatusType.AMBER_FLASHING_ON;
                                break;
                            case PlannedLampStatusType.Dark:
                                status = WellKnownTrafficLightControllerStatusType.NO_SOURCE_POWER_IS_AVAILABLE;
                                break;
                        }

                        // The three alarm checks run in order and each overwrites the last, so
                        // SY wins over FL, which wins over BO. Any alarm result also replaces the
                        // planned lamp mapping.
                        if(site.SiteStatus.AlarmDetails != null && site.SiteStatus.AlarmDetails.Alarms.Count > 0)
                        {
                            // Blackout: the lamps are dark on a fault.
                            if(site.SiteStatus.AlarmDetails.Alarms.Contains(AlarmType.BO))
                            {
                                status = WellKnownTrafficLightControllerStatusType.NO_SOURCE_POWER_IS_AVAILABLE;
                            }

                            // Forced fallback: a fault has put the site out of SCATS coordination.
                            if (site.SiteStatus.AlarmDetails.Alarms.Contains(AlarmType.FL))
                            {
                                status = WellKnownTrafficLightControllerStatusType.AMBER_FLASHING_OFF;
                            }

                            // Synchronising: the site is tracking its plan.
                            if (site.SiteStatus.AlarmDetails.Alarms.Contains(AlarmType.SY))
                            {
                                status = WellKnownTrafficLightControllerStatusType.NORMAL;
                            }
                        }

                        // With special facilities assigned, the controller mode alone decides the
                        // operating mode and StoredLinkMode is not consulted; otherwise the stored
                        // link mode is mapped.
                        if(site.SpecialFacilities != null && site.SpecialFacilities.bAssigned)
                        {
                            switch (site.SpecialFacilities.ControllerMode)
                            {
                                case ControllerMode.Isolated:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.NON_SYNCHRONIZED_OPERATIVE_MODE;
                                    break;
                                // Flexilink: linked by the controller's own clock, without the master.
                                case ControllerMode.Flexilink:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.SYNCHRONIZED_LOCAL_MODE;
                                    break;
                                case ControllerMode.Masterlink:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.MASTER_MODE;
                                    break;
                                // Hurry call: a priority call, as for an emergency vehicle.
                                case ControllerMode.HurryCall:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.EMERGENCY_VEHICLE;
                                    break;
                                // Police or maintenance staff run the site by hand.
                                case ControllerMode.PoliceOff:
                                case ControllerMode.PoliceManual:
                                case ControllerMode.PoliceRed:
                                case ControllerMode.Maintenance:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.INTERVENTION;
                                    break;
                                // Unmapped controller modes leave the operating mode UNDEFINED (the
                                // library holds no hard-linked mode).
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // StoredLinkMode values not listed leave the operating mode UNDEFINED.
                            switch(site.SiteStatus.StoredLinkMode)
                            {
                                case StoredLinkMode.None:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.NON_SYNCHRONIZED_OPERATIVE_MODE;
                                    break;
                                case StoredLinkMode.Local:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.SYNCHRONIZED_LOCAL_MODE;
                                    break;
                                case StoredLinkMode.Remote:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.SYNCHRONIZED_REMOTE_MODE;
                                    break;
                                case StoredLinkMode.RemoteTightClose:
                                    operativeMode = WellKnownTrafficLightControllerOperativeModeType.MASTER_MODE;
                                    break;
                            }
                        }

                        // Two overrides from memory run after all reply mapping, in this order. A
                        // remembered PhaseStatus of 0 or more is cast straight to the status enum.
                        // A set Nocoms flag then forces NORMAL over everything. Example: planned
                        // Amber gives AMBER_FLASHING_ON, alarms BO and SY end at NORMAL, and a
                        // PhaseStatus of -1 leaves it untouched. This method never sets
                        // PhaseStatus or Nocoms itself.
                        if(ssm.PhaseStatus > -1)
                        {
                            status = (WellKnownTrafficLightControllerStatusType)ssm.PhaseStatus;
                        }
                        if(ssm.Nocoms)
                        {
                            status = WellKnownTrafficLightControllerStatusType.NORMAL;
                        }

                        if (config.LogSite == -1 || config.LogSite == site.SiteId)
                        {
                            Logger.Info($"Site {site.SiteId} status is {status} - planned status is {status} - NoComs {ssm.Nocoms} - phase status is {(ssm.PhaseStatus > -1 ? (object)(WellKnownTrafficLightControllerStatusType)ssm.PhaseStatus : "UNKNOWN")}");
                        }

                        // Set
                        ssm.Status = (int)status;
                        // Status and operating mode are held in memory as ints. Plan numbers are
                        // refreshed only when the reply carries PlanNumbers; otherwise the
                        // previously remembered numbers are reported again.
                        ssm.OperativeMode = (int)operativeMode;
                        if (site.PlanNumbers != null)
                        {
                            ssm.SplitPlanNumber = site.PlanNumbers.SplitPlanNumber;
                            ssm.OffsetPlanNumber = site.PlanNumbers.OffsetPlanNumber;
                        }

                        // Create a DiagnosticsStatus
                        DiagnosticStatus deviceDiagnoStatus = new DiagnosticStatus
                        {
                            AssociatedAsset = deviceAsset.Uid,
                            StatusTime = receiveDate,
                            LastUpdateTime = Libs.Abstractions.Clock.Now,
                            Status = ssm.Status,
                        };

                        // Parameters
                        deviceDiagnoStatus.Parameters = new List<Parameter>()
                        {
                            new Parameter()
                            {
                                // OPERATING_MODE is the one parameter whose value is the int
                                // itself. The others are strings, with boolean flags written as
                                // "1" or "0".
                                Key = WellKnownParameterKeyType.OPERATING_MODE.ToString(),
                                Value = ssm.OperativeMode
                            }
                        };

                        // Plan numbers come from memory, so they may come from an earlier reply,
                        // as noted above.
                        deviceDiagnoStatus.Parameters.Add(new Parameter()
                        {
                            Key = WellKnownParameterKeyType.SCATS_ACTIVE_SPLIT_PLAN.ToString(),
                            Value = ssm.SplitPlanNumber.ToString()
                        });

                        deviceDiagnoStatus.Parameters.Add(new Parameter()
                        {
                            Key = WellKnownParameterKeyType.SCATS_ACTIVE_OFFSET_PLAN.ToString(),
                            Value = ssm.OffsetPlanNumber.ToString()
                        });

                        // Dwell was copied from this reply's SiteStatus just above, so unlike the
                        // sub-system values it always reflects the current reply.
                        deviceDiagnoStatus.Parameters.Add(new Parameter()
                        {
                            Key = WellKnownParameterKeyType.SCATS_DWELL.ToString(),
                            Value = ssm.Dwell ? "1" : "0"
                        });

                        // INFO - Redmine #1731 - 23/05/2022 - BEGIN
                        if (ssm.HasSubSystemStatusData)
                        {
                            // These parameters are read only from memory, never from this reply.
                            // They are added only once HasSubSystemStatusData is set on the site's
                            // memory, so a site without that data sends the shorter parameter
                            // list.
                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_SUBSYSTEM_PLAN.ToString(),
                                Value = ssm.ActiveSubsystemPlan.ToString()
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_SUBSYSTEM_PLAN_LOCK.ToString(),
                                Value = ssm.ActiveSubsystemPlanLock ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_SUBSYSTEM_PLAN_TRIM.ToString(),
                                Value = ssm.ActiveSubsystemPlanTrim ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_LINK_PLAN.ToString(),
                                Value = ssm.ActiveLinkPlan.ToString()
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_LINK_PLAN_LOCK.ToString(),
                                Value = ssm.ActiveLinkPlanLock ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_LINK_PLAN_TRIM.ToString(),
                                Value = ssm.ActiveLinkPlanTrim ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_MARRIAGE_DIVORCE.ToString(),
                                Value = ssm.MarriageDivorce.ToString()
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_MARRIAGE_DIVORCE_LOCK.ToString(),
                                Value = ssm.MarriageDivorceLock ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_MARRIAGE_DIVORCE_TRIM.ToString(),
                                Value = ssm.MarriageDivorceTrim ? "1" : "0"
                            });                            

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_DEGREE_OF_SATURATION.ToString(),
                                Value = ssm.DegreeOfSaturation.ToString()
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_CYCLE_LENGTH.ToString(),
                                Value = ssm.ActiveCycleLength.ToString()
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_CYCLE_LENGTH_LOCK.ToString(),
                                Value = ssm.ActiveCycleLengthLock ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_ACTIVE_CYCLE_LENGTH_TRIM.ToString(),
                                Value = ssm.ActiveCycleLengthTrim ? "1" : "0"
                            });

                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_REQUIRED_CYCLE_LENGTH.ToString(),
                                Value = ssm.RequiredCycleLength.ToString()
                            });

                            // Link is passed on as stored, without the ToString conversion applied
                            // to the numeric values.
                            deviceDiagnoStatus.Parameters.Add(new Parameter()
                            {
                                Key = WellKnownParameterKeyType.SCATS_LINK.ToString(), 
                                Value = ssm.Link
                            });
                        }
                        // INFO - Redmine #1731 - 23/05/2022 - END

                        deviceDiagnoStatus.Parameters.Add(new Parameter()
                        {
                            Key = WellKnownParameterKeyType.SCATS_PHASE_DWELL.ToString(),
                            Value = ssm.PhaseDwell.ToString()
                        });

                        // Update memory status
                        lock (_lockStatusMemory)
                        {
                            // The lock guards _dictSites. The write-back sits inside the
                            // SiteStatus branch, so memory is stored only for sites that produced
                            // a status, after that status is fully built.
                            _dictSites[site.SiteId] = ssm;
                        }

                        // Add diagnostics status
                        diagnoCollection.Items.Add(deviceDiagnoStatus);


                        if (config.LogSite == -1 || config.LogSite == site.SiteId)
                        {
                            // Builds one log line listing every parameter as key=value, with a
                            // trailing separator left after the last pair.
                            string plist = $"Site {site.SiteId} diagnostic: LastUpateTime={deviceDiagnoStatus.LastUpdateTime.ToStringLocal()}\n";
                            foreach (var p in deviceDiagnoStatus.Parameters)
                            {
                                // Keys that parse as integers are printed as
                                // WellKnownParameterKeyType names; the enum-name keys used in this
                                // method are printed as they are.
                                if (int.TryParse(p.Key, out int i))
                                {
                                    plist += ((WellKnownParameterKeyType)i).ToString();
                                }
                                else
                                {
                                    plist += p.Key;
                                }
                                plist += "=" + p.Value.ToString() + ", ";
                            }
                            Logger.Info(plist);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs with the exception object, so details beyond the message reach the
                    // logger; the site's status is simply absent from the result.
                    Logger.Warn($"Collecting diagnostic status for site {site.SiteId}", ex);
                }
            }

            // Returned even when some sites failed or were skipped; callers see only the statuses
            // that were built.
            return diagnoCollection;
        }

        /// <summary>
        /// Publishes on the configured emergency topic. Nothing is caught here, so a send failure
        /// on the dwell path lands in the per-site catch and stops that site's status.
        /// </summary>
        private void NotifyEmergency(EmergencyNotification notification)
        {
            messageBroker.Send(config.MessageBrokerTopicSendEmergencyNotification, notification);
        }

        /// <summary>
        /// Sends the detector diagnostic statuses of a detector count reply and, with
        /// EnableMeasurementData, the counts received as measurements of the detector assets.
        /// </summary>
        private void ProcessDetectorCount(byte[] message)
        {
            // The configured protocol version decides how MergeFrom reads the raw bytes.
            var response = new ScatsParser.DetectorCountResponse();
            response.MergeFrom(message, config.SCATSProtocol.Version);

            // One receive time taken after parsing is shared by every detector status from this
            // reply.
            var receiveDate = Libs.Abstractions.Clock.Now;
            var diagnoStatus = GetDetectorsDiagnosticStatusCollection(response, receiveDate);
            // Sends only when at least one status was built, and the counter grows by the number
            // of statuses sent, not by the number of replies.
            if (diagnoStatus.Items.Any())
            {
                _counterDetDiagno += diagnoStatus.Items.Count;
                siteStatusCommunicator.Send(diagnoStatus, null);
            }

            // With measurement data disabled, only diagnostics are sent and the counts are
            // dropped.
            if (!config.EnableMeasurementData)
                return;

            List<Measurement> counts = new List<Measurement>();
            foreach (SiteDetectors siteDetectors in response.Sites)
            {
                // Only a count word is a count; no-data and alarm words are not.
                foreach (Detector detector in siteDetectors.Detectors.Where(d => d.ResponseType == DetectorResponseType.CountReceived))
                {
                    // Unlike the diagnostic path, each counted detector is looked up directly in
                    // the status map rather than through a per-site preloaded list, so any
                    // detector number is accepted here.
                    string externalId = ScatsUtils.GetDetectorExternalId(siteDetectors.SiteId, detector.DetectorId);
                    Asset detectorAsset = statusMap.Asset.Get(new AssetExternalKey(externalId, config.OmniaSystemUid, AssetType.TrafficDetector));
                    // A missing asset or one without a Uid skips only this detector; the other
                    // counts still go out.
                    if (detectorAsset?.Uid == null)
                    {
                        Logger.Debug($"Detector count cannot be sent: asset not found for ExternalId={externalId}");
                        continue;
                    }

                    // Measurement and sample time use the reply's own DateTime, whereas
                    // diagnostics use the local receiveDate. Each detector yields one measurement
                    // holding a single sample whose value is its count.
                    counts.Add(new Measurement
                    {
                        Type = MeasurementType.DetectorCount,
                        DataType = MeasurementDataType.Float,
                        MeasurementTime = response.DateTime,
                        AssociatedAsset = detectorAsset.Uid,
                        Samples = new List<Sample> { new Sample { Time = response.DateTime, Value = detector.Count } }
                    });
                }
            }

            // All counts of the reply go out in one MeasurementCollection, and the counter adds
            // the number of measurements sent.
            if (counts.Any())
            {
                _counterDetMeasurements += counts.Count;
                messageBroker.Send(config.MessageBrokerTopicSendDetectorCount, new MeasurementCollection(counts));
            }
        }

        /// <summary>
        /// For each site, preloads the detector assets the status map knows, then gives a status to
        /// each replied detector and to each known detector the reply left out. An empty Sites list
        /// yields an empty Items list.
        /// </summary>
        private DiagnosticStatusCollection GetDetectorsDiagnosticStatusCollection(ScatsParser.DetectorCountResponse response, DateTime receiveDate)
        {
            DiagnosticStatusCollection detectorDiagnosticStatusCollection = new DiagnosticStatusCollection();
            detectorDiagnosticStatusCollection.Items = new List<DiagnosticStatus>();

            foreach (SiteDetectors siteDetectors in response.Sites)
            {
                // Get asset
                string deviceExternalId = ScatsUtils.GetSiteExternalId(siteDetectors.SiteId);

                // Create detector list
                List<Asset> detectorList = new List<Asset>();
                // Probes detector numbers 1 through 64 only, so a replied detector numbered
                // outside that range finds no asset in the list and is skipped with a debug log.
                for (int i = 1; i < 65; i++)
                {
                    Asset detector = statusMap.Asset.Get(new AssetExternalKey(ScatsUtils.GetDetectorExternalId(siteDetectors.SiteId, i), config.OmniaSystemUid, AssetType.TrafficDetector));

                    if (detector != null)
                    {
                        detectorList.Add(detector);
                    }
                }

                // Collects the external ids handled from the reply, so the pass for absent
                // detectors can tell which known detectors were not listed.
                List<string> evaluatedExternalIDs = new List<string>();

                foreach (Detector detector in siteDetectors.Detectors)
                {
                    // Each detector is wrapped on its own, so one failing entry does not stop the
                    // site's remaining detectors or the absent-detector pass.
                    try
                    {
                        string externalId = ScatsUtils.GetDetectorExternalId(siteDetectors.SiteId, detector.DetectorId);
                        // Matches against the preloaded list by ExternalId instead of querying the
                        // status map again for each replied detector.
                        Asset detectorAsset = detectorList.Where(det => det.ExternalId == externalId).FirstOrDefault();
                        if (detectorAsset == null || detectorAsset.Uid == null)
                        {
                            Logger.Debug($"Detector diagnostic status cannot be sent: asset not found for ExternalId={externalId}");
                            continue;
                        }

                        // Recorded only after an asset is found. A detector listed twice produces
                        // two statuses and two entries here, which the Contains check below
                        // tolerates.
                        evaluatedExternalIDs.Add(externalId);

                        // Get Status
                        WellKnownTrafficDetectorStatusType status = WellKnownTrafficDetectorStatusType.NORMAL;
                        // Only a count word counts as NORMAL. Example: a detector answering with a
                        // no-data or alarm word gets CALL.
                        if (detector.ResponseType != DetectorResponseType.CountReceived)
                        {
                            status = WellKnownTrafficDetectorStatusType.CALL;
                        }

                        // Create a DiagnosticsStatus
                        DiagnosticStatus detectorDiagnosticStatus = new DiagnosticStatus();
                        detectorDiagnosticStatus.AssociatedAsset = detectorAsset.Uid;
                        detectorDiagnosticStatus.StatusTime = receiveDate;
                        detectorDiagnosticStatus.LastUpdateTime = Libs.Abstractions.Clock.Now;
                        detectorDiagnosticStatus.Status = (int)status;
                        detectorDiagnosticStatusCollection.Items.Add(detectorDiagnosticStatus);
                    }
                    catch (Exception ex)
                    {
                        // Logs only the exception message together with the detector and site ids;
                        // that detector's status is dropped.
                        Logger.Warn($"Collecting diagnostic status of detector {detector.DetectorId} for site {siteDetectors.SiteId}: {ex.Message}");
                    }
                }

                // Evaluate diagnostic for missed detector (not in replyed detector list)
                foreach (Asset missedDetector in detectorList.Where(det => !evaluatedExternalIDs.Contains(det.ExternalId)))
                {
                    // Create a DiagnosticsStatus
                    DiagnosticStatus detectorDiagnosticStatus = new DiagnosticStatus();
                    // Reached for detectors the status map knows but the reply did not list.
                    // Example: assets exist for detectors 1, 2 and 3 and the reply lists 1 and 3,
                    // so detector 2 gets this status. Apart from the asset and times, only the
                    // parameter below is set here.
                    detectorDiagnosticStatus.AssociatedAsset = missedDetector.Uid;
                    detectorDiagnosticStatus.LastUpdateTime = Libs.Abstractions.Clock.Now;
                    detectorDiagnosticStatus.StatusTime = receiveDate;
                    detectorDiagnosticStatus.Parameters = new List<Parameter>
                    {
                        new Parameter
                        {
                            // The key is the literal string "1" rather than an enum name, with -1
                            // as its value.
                            Key = "1",
                            Value = -1
                        }
                    };
                    detectorDiagnosticStatusCollection.Items.Add(detectorDiagnosticStatus);
                }
            }

            // Holds the statuses for replied and absent detectors across all sites of the reply.
            return detectorDiagnosticStatusCollection;
        }
    }
}
