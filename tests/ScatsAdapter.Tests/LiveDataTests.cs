/*
 * Feeds the running service with SCATS live data frames built here byte by byte and checks what it
 * publishes on the broker: alarms, diagnostic status, emergency notifications, signal group and
 * detector count measurements, and the SCATS requests that commands trigger. Each test first
 * writes its assets into the Redis Asset hash with Put, may set per-site memory through the
 * adapter's static GetSiteStatusMemory, then starts a recorder on a topic and publishes a frame.
 * SiteStatusFrame, Site, Status, Plans and PhaseInfo compose site status frames from optional
 * sections and a flags byte. Each test uses its own sites, so results left behind by the shared
 * service do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using Newtonsoft.Json;
using StackExchange.Redis;
using Xunit;
using Adapter = Braroro.Elvovia.TC.Omnia.ScatsAdapter.ScatsAdapter;

namespace ScatsAdapter.Tests
{
    /// <summary>
    /// Live data (S6-S12) through the running service: sites 200-299, regions 3 and 4, one site per
    /// test, assets with Uids "live-...".
    /// </summary>
    [Collection("Service")]
    public class LiveDataTests
    {
        private readonly ServiceFixture fixture;

        public LiveDataTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void S6_AlarmsOpenThenCloseAndDetectorAlarmParametersChange()
        {
            // The controller asset must be in the Asset hash before the frame, or the site has
            // nothing to report against.
            var tlc = Put("live-tlc-201", "site-201", AssetType.TrafficLightController);
            var alarms = fixture.Record(fixture.Config.MessageBrokerTopicSendAlarm);

            // The status word gets the alarm flag from Status; the detector alarm bit 1u << 2 is
            // expected to read back as vehicle detector 3.
            fixture.PublishFrame(SiteStatusFrame(Site(201, Status(0, (uint)(AlarmType.BO | AlarmType.DA), 1u << 2))));
            // AlarmsOf waits for the first collection holding this controller and takes its alarm
            // list.
            var open = AlarmsOf(alarms, tlc.Uid);
            Assert.Equal(new[] { "BO", "DA" }, open.Select(a => a.Code).OrderBy(c => c));
            Assert.All(open, a => Assert.Null(a.EndTime));
            // Parameters are joined as key=value in order, so both the names and their order are
            // checked.
            Assert.Equal("Vehicle detector=3", string.Join(",", open.Single(a => a.Code == "DA").Parameters.Select(p => p.Key + "=" + p.Value)));

            // BO ends; DA stays but its detectors change (push button 1 added): closed and opened anew.
            alarms = fixture.Record(fixture.Config.MessageBrokerTopicSendAlarm);
            // Bit 24 is added to the detector alarm word, and the assert below expects it to read
            // as push button 1.
            fixture.PublishFrame(SiteStatusFrame(Site(201, Status(0, (uint)AlarmType.DA, 1u << 2 | 1u << 24))));
            var next = AlarmsOf(alarms, tlc.Uid);
            var bo = open.Single(a => a.Code == "BO");
            var closedBo = next.Single(a => a.Uid == bo.Uid);
            // The closed BO alarm keeps the Uid and StartTime of the opened one and gains an
            // EndTime.
            Assert.Equal(bo.StartTime, closedBo.StartTime);
            Assert.NotNull(closedBo.EndTime);
            // The old DA alarm is closed by Uid, and a new open DA carries both detectors.
            Assert.NotNull(next.Single(a => a.Uid == open.Single(o => o.Code == "DA").Uid).EndTime);
            var newDa = next.Single(a => a.Code == "DA" && a.EndTime == null);
            Assert.Equal("Vehicle detector=3,Push button=1", string.Join(",", newDa.Parameters.Select(p => p.Key + "=" + p.Value)));
        }

        [Fact]
        public void S7_DiagnosticStatusAndDwellNotifications()
        {
            var tlc = Put("live-tlc-211", "site-211", AssetType.TrafficLightController);
            var diagnostics = fixture.Record(fixture.Config.MessageBrokerTopicSendDiagnosticStatus);
            var notifications = fixture.Record(fixture.Config.MessageBrokerTopicSendEmergencyNotification);

            // Planned lamps green, dwell, split plan 5, offset plan 2, masterlink, in dwell on phase B.
            fixture.PublishFrame(SiteStatusFrame(Site(211, Status(0x0080), Plans(5, 2, ControllerMode.Masterlink), PhaseInfo(Phase.B, true))));
            var status = DiagnosticOf(diagnostics, tlc.Uid);
            // The status is AMBER_FLASHING_OFF here.
            Assert.Equal((int)WellKnownTrafficLightControllerStatusType.AMBER_FLASHING_OFF, status.Status);
            // Parameter values are compared as strings, so ints and other boxed values read alike.
            var parameters = status.Parameters.ToDictionary(p => p.Key, p => p.Value.ToString());
            Assert.Equal(((int)WellKnownTrafficLightControllerOperativeModeType.MASTER_MODE).ToString(), parameters["OPERATING_MODE"]);
            Assert.Equal("5", parameters["SCATS_ACTIVE_SPLIT_PLAN"]);
            Assert.Equal("2", parameters["SCATS_ACTIVE_OFFSET_PLAN"]);
            Assert.Equal("1", parameters["SCATS_DWELL"]);
            Assert.Equal("B", parameters["SCATS_PHASE_DWELL"]);
            // The notification's Action is the phase in dwell as an int.
            Assert.Equal((int)Phase.B, notifications.WaitFor<EmergencyNotification>(n => n.AssociatedAsset == tlc.Uid).Single().Action);

            // Same phase out of dwell: the dwell ends (NONE).
            notifications = fixture.Record(fixture.Config.MessageBrokerTopicSendEmergencyNotification);
            // Only the status and phase sections are sent this time, with dwell off.
            fixture.PublishFrame(SiteStatusFrame(Site(211, Status(0), phase: PhaseInfo(Phase.B, false))));
            Assert.Equal((int)Phase.NONE, notifications.WaitFor<EmergencyNotification>(n => n.AssociatedAsset == tlc.Uid).Single().Action);
        }

        [Fact]
        public void S7_PhaseStatusAndNocomsOverrideTheLampStatus_SiteWithoutAssetSkipped()
        {
            var phased = Put("live-tlc-212", "site-212", AssetType.TrafficLightController);
            var nocoms = Put("live-tlc-213", "site-213", AssetType.TrafficLightController);
            // The site list (asset alignment) marks a site without communication.
            Adapter.GetSiteStatusMemory(213).Nocoms = true;
            // A separate phase status frame for site 212 reports phase A flashing before the
            // status frame below.
            fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.SiteStatus, Bytes(
                ScatsUtils.UshortToWordBytes(0xFFFE), ScatsUtils.UshortToWordBytes(212), new byte[] { (byte)Phase.A, (byte)LampStatus.Flashing })));
            // Recording starts after the phase frame, so only the status frame below is awaited.
            var diagnostics = fixture.Record(fixture.Config.MessageBrokerTopicSendDiagnosticStatus);

            // Planned green at 212 (flashing by the phase change), planned dark at 213, 299 without asset.
            fixture.PublishFrame(SiteStatusFrame(Site(299, Status(0)), Site(212, Status(0)), Site(213, Status(2 << 11))));
            // Site 299 has no asset, so the collection holds just the two controllers.
            var items = diagnostics.WaitFor<DiagnosticStatusCollection>(c => c.Items.Any(d => d.AssociatedAsset == phased.Uid)).Single().Items;
            Assert.Equal(2, items.Count);
            Assert.Equal((int)WellKnownTrafficLightControllerStatusType.AMBER_FLASHING_ON, items.Single(d => d.AssociatedAsset == phased.Uid).Status);
            // For 213 the status is NORMAL even though the frame plans it dark.
            Assert.Equal((int)WellKnownTrafficLightControllerStatusType.NORMAL, items.Single(d => d.AssociatedAsset == nocoms.Uid).Status);
        }

        [Fact]
        public void S8_SignalGroupStatesFromTheGreenMask()
        {
            var tlc = Put("live-tlc-221", "site-221", AssetType.TrafficLightController);
            // The ProgressId parameter gives the signal group's number within its controller: 1
            // for the vehicular group, 3 for the pedestrian one.
            var vehicle = Put("live-sg-221-v1", "signalgroup-vehicular-221-1", AssetType.SignalGroup, tlc.Uid, 1);
            var pedestrian = Put("live-sg-221-p1", "signalgroup-pedestrian-221-1", AssetType.SignalGroup, tlc.Uid, 3);
            // A group of another controller with ProgressId 3 must not be reported from site 221's
            // frame.
            Put("live-sg-222-v1", "signalgroup-vehicular-222-1", AssetType.SignalGroup, "live-tlc-222", 3);
            var feedback = fixture.Record(fixture.Config.MessageBrokerTopicSendSignalFeedback);

            // Groups 1 and 2 green, group 3 not.
            fixture.PublishFrame(SiteStatusFrame(Site(221, groups: Bytes(ScatsUtils.UintToDoubleWordBytes(0b011), new byte[1]))));
            var measurements = feedback.WaitFor<MeasurementCollection>(c => c.Items.Any(m => m.AssociatedAsset == vehicle.Uid)).Single().Items;
            // Two measurements: the two groups of controller 221, and none for the group of 222.
            Assert.Equal(2, measurements.Count);
            Assert.All(measurements, m => Assert.Equal(MeasurementType.SignalGroupState, m.Type));
            // Group 1 is in the mask and reads 1; group 3 is not and reads 0.
            Assert.Equal("1", measurements.Single(m => m.AssociatedAsset == vehicle.Uid).Samples.Single().Value.ToString());
            Assert.Equal("0", measurements.Single(m => m.AssociatedAsset == pedestrian.Uid).Samples.Single().Value.ToString());
        }

        [Fact]
        public void S9_SubsystemPlanDetailsReachTheSitesOfThatRegionAndSubsystem()
        {
            var inside = Put("live-tlc-231", "site-231", AssetType.TrafficLightController);
            var outside = Put("live-tlc-232", "site-232", AssetType.TrafficLightController);
            // As the region details (asset alignment) place them.
            SetRegion(231, 3, 7);
            // The same subsystem number in another region must not receive the plan details.
            SetRegion(232, 4, 7);
            var diagnostics = fixture.Record(fixture.Config.MessageBrokerTopicSendDiagnosticStatus);

            // Region 3, subsystem 7: saturation 85, cycle 96 (no lock, no trim), required 100,
            // subsystem plan 5 trimmed, link plan 2 locked.
            fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.SubsystemStatus, Bytes(
                new byte[] { (byte)SubsystemStatusResponse.SubType.Data, 0, 0, 3, 7, 0, 0, 85, 0, 0 },
                ScatsUtils.UshortToWordBytes(0), ScatsUtils.UshortToWordBytes(96), ScatsUtils.UshortToWordBytes(100),
                new byte[] { 0x45, 0, 0x82, 0, 0, 0, 0, 0, 0, 0, 0 })));
            // The subsystem data is published first, so the site status that follows carries it
            // into the diagnostics.
            fixture.PublishFrame(SiteStatusFrame(Site(231, Status(0)), Site(232, Status(0))));

            var items = diagnostics.WaitFor<DiagnosticStatusCollection>(c => c.Items.Any(d => d.AssociatedAsset == inside.Uid)).Single().Items;
            var parameters = items.Single(d => d.AssociatedAsset == inside.Uid).Parameters.ToDictionary(p => p.Key, p => p.Value.ToString());
            Assert.Equal("5", parameters["SCATS_ACTIVE_SUBSYSTEM_PLAN"]);
            Assert.Equal("1", parameters["SCATS_ACTIVE_SUBSYSTEM_PLAN_TRIM"]);
            Assert.Equal("0", parameters["SCATS_ACTIVE_SUBSYSTEM_PLAN_LOCK"]);
            Assert.Equal("2", parameters["SCATS_ACTIVE_LINK_PLAN"]);
            Assert.Equal("1", parameters["SCATS_ACTIVE_LINK_PLAN_LOCK"]);
            Assert.Equal("96", parameters["SCATS_ACTIVE_CYCLE_LENGTH"]);
            Assert.Equal("0", parameters["SCATS_ACTIVE_CYCLE_LENGTH_LOCK"]);
            Assert.Equal("0", parameters["SCATS_ACTIVE_CYCLE_LENGTH_TRIM"]);
            Assert.Equal("100", parameters["SCATS_REQUIRED_CYCLE_LENGTH"]);
            Assert.Equal("85", parameters["SCATS_DEGREE_OF_SATURATION"]);
            Assert.Equal("None", parameters["SCATS_LINK"]);
            // Site 232 gets a diagnostic status, but without the subsystem plan parameters.
            Assert.DoesNotContain(items.Single(d => d.AssociatedAsset == outside.Uid).Parameters, p => p.Key == "SCATS_ACTIVE_SUBSYSTEM_PLAN");
            // The saturation log holds the site and the degree of saturation as 231->85.
            Assert.Contains("231->85", File.ReadAllText(Path.Combine(FileLogger.Folder, "SATURATION.log")));
        }

        [Fact]
        public void S10_DetectorCountsGiveDiagnosticsAndCountMeasurements()
        {
            // Detector external ids come from ScatsUtils.GetDetectorExternalId, matching the ids
            // the service resolves.
            var detectors = new[] { 1, 2, 3 }.Select(n => Put("live-det-241-" + n, ScatsUtils.GetDetectorExternalId(241, n), AssetType.TrafficDetector)).ToArray();
            var diagnostics = fixture.Record(fixture.Config.MessageBrokerTopicSendDiagnosticStatus);
            var counts = fixture.Record(fixture.Config.MessageBrokerTopicSendDetectorCount);

            // Detector 1 counted 17, detector 2 in alarm, detector 3 missing from the reply.
            fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.DetectorCount, Bytes(
                new byte[] { 0 }, ScatsUtils.DataTimeToDoubleWord(DateTime.Now), ScatsUtils.UshortToWordBytes(241),
                new byte[] { 2, 1 }, ScatsUtils.UshortToWordBytes(17), new byte[] { 2 }, ScatsUtils.UshortToWordBytes(Detector.DetectorAlarm))));

            var items = diagnostics.WaitFor<DiagnosticStatusCollection>(c => c.Items.Any(d => d.AssociatedAsset == detectors[0].Uid)).Single().Items;
            Assert.Equal((int)WellKnownTrafficDetectorStatusType.NORMAL, items.Single(d => d.AssociatedAsset == detectors[0].Uid).Status);
            Assert.Equal((int)WellKnownTrafficDetectorStatusType.CALL, items.Single(d => d.AssociatedAsset == detectors[1].Uid).Status);
            // Detector 3, absent from the reply, gets the single parameter 1=-1 instead of a
            // count.
            Assert.Equal("1=-1", string.Join(",", items.Single(d => d.AssociatedAsset == detectors[2].Uid).Parameters.Select(p => p.Key + "=" + p.Value)));
            // Only detector 1 yields a count measurement, with its value 17.
            var measurement = counts.WaitFor<MeasurementCollection>(c => c.Items.Any(m => m.AssociatedAsset == detectors[0].Uid)).Single().Items.Single();
            Assert.Equal(MeasurementType.DetectorCount, measurement.Type);
            Assert.Equal("17", measurement.Samples.Single().Value.ToString());
        }

        [Fact]
        public void S11_StartCommandPollsTheControllerSiteUntilStopped()
        {
            var tlc = Put("live-tlc-251", "site-251", AssetType.TrafficLightController);
            var signalGroup = Put("live-sg-251-v1", "signalgroup-vehicular-251-1", AssetType.SignalGroup, tlc.Uid, 1);
            fixture.Connect();
            // The expected poll: a normal TLC request for site 251 with seven default data
            // options, turned into the exact frame the service must send.
            var expected = new SiteStatusRequest { RequestType = SiteStatusRequestType.NormalTLC, RequestSubType = SiteStatusRequestSubType.TLC_Normal };
            expected.DefaultRequestDataOptions.AddRange(new[] { SiteStatusRequestDataOption.StatusMessage, SiteStatusRequestDataOption.StageGapRequest,
                SiteStatusRequestDataOption.EmergencyStatusDataRequest, SiteStatusRequestDataOption.SystemAttributesRequest, SiteStatusRequestDataOption.CapacityRequest,
                SiteStatusRequestDataOption.SatCallStatusRequest, SiteStatusRequestDataOption.VitalDataRequest });
            expected.Sites.Add(new SiteDataTypes { SiteId = 251 });
            // The frame depends on the configured protocol version, so it is built with the same
            // version the service uses.
            var frame = expected.GetRequestMessage(fixture.Config.SCATSProtocol.Version);
            var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);

            // The signal group is not a controller: only the controller's site is polled.
            SendCommands(CommandType.StartSiteSignalFeedbackRequest, signalGroup.Uid, tlc.Uid);
            // At least two identical frames prove the site is polled again and not just once.
            Assert.True(requests.WaitFor<ScatsMessageContainer>(r => r.Data.SequenceEqual(frame), 2).Count >= 2);  // a late tick can bring one more

            SendCommands(CommandType.StopSiteSignalFeedbackRequest, tlc.Uid);
            // The wait lets the stop and any poll already in flight arrive before the new
            // recording starts.
            Thread.Sleep(3000);  // the stop, and frames already sent, can arrive late on a busy host
            requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);
            Thread.Sleep(2500);
            // A fresh 2.5-second recording must contain no poll frame for the site.
            Assert.DoesNotContain(requests.Messages<ScatsMessageContainer>(), r => r.Data.SequenceEqual(frame));
        }

        [Fact]
        public void S12_StopCommandsRequestTheSiteAndJoinTheSubscription()
        {
            var tlc = Put("live-tlc-261", "site-261", AssetType.TrafficLightController);
            fixture.Connect();
            var site = new SiteDataTypes { SiteId = 261 };
            site.RequestDataOptions.AddRange(new[] { SiteStatusRequestDataOption.StageCountdownDelta, SiteStatusRequestDataOption.SignalFaults,
                SiteStatusRequestDataOption.CommError, SiteStatusRequestDataOption.DetectorFaults, SiteStatusRequestDataOption.HardwareAlarm,
                SiteStatusRequestDataOption.SignalGroupState, SiteStatusRequestDataOption.SignalGroupAnomalies });
            // The site request alone, with the subtype that asks for some sites and only the
            // site's own data options.
            var request = new SiteStatusRequest { RequestSubType = SiteStatusRequestSubType.RequestSomeSite };
            request.Sites.Add(site);
            var frame = request.GetRequestMessage(fixture.Config.SCATSProtocol.Version);
            // The subscription, options of both settings, with the site merged in.
            request.DefaultRequestDataOptions.AddRange(new[] { SiteStatusRequestDataOption.SiteStatus, SiteStatusRequestDataOption.StageCountdownDelta,
                SiteStatusRequestDataOption.SignalFaults, SiteStatusRequestDataOption.HardwareAlarm, SiteStatusRequestDataOption.CommError,
                SiteStatusRequestDataOption.DetectorFaults, SiteStatusRequestDataOption.Speed, SiteStatusRequestDataOption.SignalGroupState,
                SiteStatusRequestDataOption.SignalGroupAnomalies });
            // The same request object, now with the subscription's default options, gives the
            // subscription frame that includes the site.
            var subscription = request.GetRequestMessage(fixture.Config.SCATSProtocol.Version);
            var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);

            // The second incoming topic carries commands; the two stop commands for one controller
            // arrive in a single list.
            fixture.Broker.Send(fixture.Config.MessageBrokerIncomingTopics[1], new List<Command>
            {
                new Command { Type = CommandType.StopSiteDiagnostics, AssociatedAsset = tlc.Uid },
                new Command { Type = CommandType.StopSignalFeedback, AssociatedAsset = tlc.Uid },
            });
            // The site must be requested exactly once, though both commands name it.
            Assert.Single(requests.WaitFor<ScatsMessageContainer>(r => r.Data.SequenceEqual(frame)));
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => r.Data.SequenceEqual(subscription)));
        }

        private Asset Put(string uid, string externalId, AssetType type, string controllerUid = null, int? progressId = null)
        {
            // Code reuses the external id, and SystemUid is the configured one, so the service
            // counts the asset as its own.
            var asset = new Asset { Uid = uid, ExternalId = externalId, Code = externalId, SystemUid = fixture.Config.OmniaSystemUid, Type = type };
            if (controllerUid != null)
            {
                // Signal groups are tied to their controller through an associated asset of type
                // TrafficLightController.
                asset.AddAssociatedAsset("TrafficLightController", controllerUid);
            }
            if (progressId != null)
            {
                asset.AddOrUpdateParameter("ProgressId", progressId.Value);
            }
            // The hash field is the lowercased Uid.
            fixture.Resolver.Resolve<IConnectionMultiplexer>().GetDatabase().HashSet("Asset", uid.ToLower(), JsonConvert.SerializeObject(asset));
            return asset;
        }

        private static void SetRegion(int siteId, int region, int subsystem)
        {
            // The memory object is taken from the adapter and changed in place.
            var memory = Adapter.GetSiteStatusMemory(siteId);
            memory.Region = region;
            memory.SubSystemNumber = subsystem;
        }

        private void SendCommands(CommandType type, params string[] assetUids)
        {
            // Each command gets a new UId, and all go to the command topic in one list.
            fixture.Broker.Send(fixture.Config.MessageBrokerIncomingTopics[1],
                assetUids.Select(uid => new Command { UId = Guid.NewGuid().ToString(), Type = type, AssociatedAsset = uid }).ToList());
        }

        private static List<Alarm> AlarmsOf(TopicRecorder recorder, string assetUid)
        {
            // Waits for the first collection that mentions the asset and takes that asset's
            // alarms; Single throws if the asset appears twice.
            return recorder.WaitFor<AlarmCollection>(c => c.Items.Any(a => a.AssociatedAsset == assetUid)).Single()
                .Items.Single(a => a.AssociatedAsset == assetUid).Alarms;
        }

        private static DiagnosticStatus DiagnosticOf(TopicRecorder recorder, string assetUid)
        {
            return recorder.WaitFor<DiagnosticStatusCollection>(c => c.Items.Any(d => d.AssociatedAsset == assetUid)).Single()
                .Items.Single(d => d.AssociatedAsset == assetUid);
        }

        /// <summary>A site status data frame: time stamp 0, then the sites.</summary>
        private static byte[] SiteStatusFrame(params byte[][] sites)
        {
            // The frame opens with a zero time stamp word, then the sites one after another.
            return ScatsUtils.GetMessageBytes(MessageType.SiteStatus, Bytes(new[] { ScatsUtils.UshortToWordBytes(0) }.Concat(sites).ToArray()));
        }

        /// <summary>One site of a site status data frame: its id, the flags of the sections given, the sections.</summary>
        private static byte[] Site(ushort siteId, byte[] status = null, byte[] plans = null, byte[] phase = null, byte[] groups = null)
        {
            // Section order sets the flag bits: status bit 0, plans bit 1, phase bit 2, bit 3
            // always clear, groups bit 4.
            var sections = new[] { status, plans, phase, null, groups };
            byte flags = 0;
            for (int i = 0; i < sections.Length; i++)
            {
                // Each given section sets its bit, so status and groups alone give 1 | 16 = 17.
                flags |= (byte)(sections[i] != null ? 1 << i : 0);
            }
            // Only the sections given are written, after the site word and the flags byte, in flag
            // order.
            return Bytes(new[] { ScatsUtils.UshortToWordBytes(siteId), new[] { flags } }.Concat(sections.Where(s => s != null)).ToArray());
        }

        /// <summary>The status word, with the alarm word (and the detector alarm word) when given.</summary>
        private static byte[] Status(ushort word, uint? alarms = null, uint? detectorAlarms = null)
        {
            // Giving alarms sets bit 0x0100 in the status word, so Status(0, alarms) writes the
            // word 0x0100 and then the alarm double word.
            return Bytes(ScatsUtils.UshortToWordBytes((ushort)(word | (alarms != null ? 0x0100 : 0))),
                alarms != null ? ScatsUtils.UintToDoubleWordBytes(alarms.Value) : new byte[0],
                detectorAlarms != null ? ScatsUtils.UintToDoubleWordBytes(detectorAlarms.Value) : new byte[0]);
        }

        private static byte[] Plans(int splitPlan, int offsetPlan, ControllerMode mode)
        {
            // Split plan in the low five bits and offset plan above them: Plans(5, 2, ...) gives 5
            // | 2 << 5 = 69 as the first byte, then the mode shifted left by 5, then a zero byte.
            return new[] { (byte)(splitPlan | offsetPlan << 5), (byte)((int)mode << 5), (byte)0 };
        }

        private static byte[] PhaseInfo(Phase phase, bool dwell)
        {
            // The phase sits in the top three bits of the first word; the third word holds the
            // dwell flag or 0.
            return Bytes(ScatsUtils.UshortToWordBytes((ushort)((int)phase << 13)), ScatsUtils.UshortToWordBytes(0),
                ScatsUtils.UshortToWordBytes((ushort)(dwell ? PhaseStatus.IN_PHASE_DWELL : 0)));
        }

        private static byte[] Bytes(params byte[][] parts)
        {
            // Concatenates the parts in order into one array.
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
