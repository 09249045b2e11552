/*
 * Exercises every job of the message library by building requests and comparing GetRequestMessage
 * output with exact bytes, or by feeding frames to a response's MergeFrom and checking the fields
 * it sets. The Hex, Ascii and Frame helpers and the ProtocolVersion constant come from the shared
 * Bytes class. The packetizer test depends on state kept between Packetize calls. The file test
 * depends on FileResponse.Instance, which the request fills in and the later replies read. That
 * ties the order of those calls together.
 */
using System;
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using Xunit;
using static ScatsMessageLib.Tests.Bytes;

namespace ScatsMessageLib.Tests
{
    /// <summary>
    /// One test per job of the message library (L1-L9), through the library's own classes.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void L1_FramesAreBuiltReadAndPacketizedAcrossCalls()
        {
            // The length word counts the type byte plus the body: three data bytes give 00 04,
            // then the SiteGraphics type byte 0C and the data unchanged.
            Assert.Equal(Hex("00 04 0C 01 02 03"), ScatsUtils.GetMessageBytes(MessageType.SiteGraphics, Hex("01 02 03")));

            // A watchdog, a zero-length frame, a site status frame and the start of a site graphics frame.
            var packetizer = new ScatsMessagePacketizer();
            // Frames are cut by their big-endian length word. 00 01 05 is a bare type byte, and 00
            // 00 yields no frame and is dropped. 00 04 0C is incomplete, so it stays buffered as
            // the remainder instead of being returned.
            var first = packetizer.Packetize(Hex("00 01 05 00 00 00 03 0D FF FF 00 04 0C"));
            Assert.Equal(new[] { Hex("00 01 05"), Hex("00 03 0D FF FF") }, first);
            Assert.Equal(Hex("00 04 0C"), packetizer.GetRemainderCopy());
            // An empty chunk returns no frames, and the next call shows it leaves the buffered 00
            // 04 0C in place.
            Assert.Empty(packetizer.Packetize(new byte[0]));

            // The remainder 00 04 0C is joined with 00 00 05 00 01. Length 4 takes 0C plus 00 00
            // 05 and closes one six-byte frame, and 00 01 stays buffered for the next call.
            var second = packetizer.Packetize(Hex("00 00 05 00 01"));
            Assert.Equal(Hex("00 04 0C 00 00 05"), Assert.Single(second));
            Assert.Equal(Hex("00 01"), packetizer.GetRemainderCopy());

            Assert.Equal(MessageType.SiteGraphics, ScatsUtils.GetMessageType(second[0]));
            // Type byte C8 matches no MessageType, so the lookup returns null instead of throwing.
            Assert.Null(ScatsUtils.GetMessageType(Hex("00 01 C8")));
            // The data length is the length word's value (4), type byte included.
            Assert.Equal(4, ScatsUtils.GetMessageDataLength(second[0]));
            Assert.True(ScatsUtils.IsValidMessage(second[0], MessageType.SiteGraphics));
            Assert.False(ScatsUtils.IsValidMessage(second[0], MessageType.SiteStatus));
            // A length word of 5 with only one byte after the type fails validation even though
            // the type matches.
            Assert.False(ScatsUtils.IsValidMessage(Hex("00 05 0C 00"), MessageType.SiteGraphics));
        }

        [Fact]
        public void L2_SessionMessagesAreEncodedAndDecoded()
        {
            // The request is 36 bytes: the length word 0x22 = 34 covers everything after itself,
            // and user id 7 is sent as the word 00 07.
            byte[] logOn = new UserLogOnRequest(7, "secret", "OMNIA").GetRequestMessage(ProtocolVersion);
            Assert.Equal(Hex("00 22 01 02 00 07"), logOn.Take(6));
            Assert.Equal(36, logOn.Length);
            string key = new string('K', 32);
            // Worked length: "omnia" plus a backslash is six characters, plus the 32-character key
            // and the type byte, giving 0x27 = 39. Name and key travel as one backslash-joined
            // ASCII string.
            Assert.Equal(Hex("00 27 02").Concat(Ascii("omnia\\" + key)), new LicenceValidationRequest("omnia", key).GetRequestMessage(ProtocolVersion));
            // NewMessageType1 = 151 is sent as 0x97 followed by three zero bytes.
            Assert.Equal(Hex("00 05 03 97 00 00 00"), new RegisterServerRequest { NewMessageType1 = 151 }.GetRequestMessage(ProtocolVersion));
            // A request with no body is only the length 1 and its type byte.
            Assert.Equal(Hex("00 01 04"), new DateTimeRequest().GetRequestMessage(ProtocolVersion));

            var licence = new LicenceValidationResponse();
            // Body trace: 00 03 gives ItsProtocolVersion 3, the two bytes 12 06 are rendered as
            // the host version string, and the last byte 2A gives build 42.
            licence.MergeFrom(Frame(MessageType.LicenceValidation, "00 03 12 06 2A"), ProtocolVersion);
            Assert.Equal(ValidationStatus.ACK_Valid_licence, licence.ValidationStatus);
            Assert.Equal((ushort)3, licence.ItsProtocolVersion);
            Assert.Equal("6.8.1", licence.HostVersion);
            Assert.Equal((ushort)42, licence.HostBuildNumber);

            var dateTime = new DateTimeResponse();
            // 07 E8 is the year 2024, then month, day, hour, minute and second take one byte each.
            // The expected value goes through ToUniversalTime, so the bytes are treated as local
            // time and the test holds in any time zone.
            dateTime.MergeFrom(Frame(MessageType.DateTime, "07 E8 05 06 07 08 09"), ProtocolVersion);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9).ToUniversalTime(), dateTime.DateTimeUtc);

            var error = new ErrorResponse();
            // The first byte echoes the refused request's type (0C, SiteGraphics) and the second
            // is the error code.
            error.MergeFrom(Frame(MessageType.Error, "0C 05"), ProtocolVersion);
            Assert.Equal(MessageType.SiteGraphics, error.InvalidRequestMessageType);
            Assert.Equal((ErrorCode)5, error.ErrorCode);

            var disconnect = new ClientDisconnectResponse();
            // The disconnect notice is parsed from a frame of the RegisterServer type, and its
            // client id is the word 00 2A = 42.
            disconnect.MergeFrom(Frame(MessageType.RegisterServer, "00 2A"), ProtocolVersion);
            Assert.Equal(42, disconnect.ClientId);
        }

        /// <summary>
        /// One byte carries either an access level or a failure status. 03 is a valid log-on at
        /// level 3, while FE and FF are failure codes that leave the access level at 0. The user id
        /// 7 comes from the word 00 07 before it.
        /// </summary>
        [Theory]
        [InlineData("03", UserLogOnResponseStatus.Valid, 3)]
        [InlineData("FE", UserLogOnResponseStatus.MaxMsgsPerConnectionExceeded, 0)]
        [InlineData("FF", UserLogOnResponseStatus.InvalidUserID, 0)]
        public void L2_LogOnStatusByteIsStatusOrAccessLevel(string status, UserLogOnResponseStatus expected, int accessLevel)
        {
            var response = new UserLogOnResponse();
            response.MergeFrom(Frame(MessageType.UserLogOn, "02 00 07", status), ProtocolVersion);
            Assert.Equal(7, response.UserId);
            Assert.Equal(expected, response.Status);
            Assert.Equal(accessLevel, response.UserAccessLevel);
        }

        [Fact]
        public void L3_InventoryMessagesAreEncodedAndDecoded()
        {
            var region = new RegionDetailsResponse();
            // Body trace: region 3, then version bytes 12 06 read as "6.8.1", and a six-byte name
            // whose trailing NULs are trimmed to "REG1". Next come the licence option word 00 14,
            // the IP C0 A8 01 0A and the GUI port 1F 90 = 8080. Sites follow at four bytes each,
            // id word first, so 00 06 03 01 is site 6 in subsystem 3.
            region.MergeFrom(Frame(MessageType.RegionDetails, "03 12 06", Ascii("REG1\0\0"), "00 14 C0 A8 01 0A 1F 90 00 05 02 01 00 06 03 01"), ProtocolVersion);
            Assert.Equal(3, region.RegionNumber);
            Assert.Equal("6.8.1", region.ScatsVersion);
            Assert.Equal("REG1", region.RegionName);
            // Licence options are looked up per flag: the single word 00 14 sets VaxCms and Antts
            // and leaves Dido clear.
            Assert.True(region.LicenceOptions[LicenceOption.VaxCms]);
            Assert.False(region.LicenceOptions[LicenceOption.Dido]);
            Assert.True(region.LicenceOptions[LicenceOption.Antts]);
            Assert.Equal(8080, region.GuiPortNumber);
            Assert.Equal(new ushort[] { 5, 6 }, region.Sites.Select(s => s.SiteId));
            Assert.Equal(3, region.Sites[1].SubsystemNumber);

            // The body is sequence 1, site word 00 05, then a closing FF byte that no property
            // sets.
            Assert.Equal(Hex("00 05 09 01 00 05 FF"), new ControllerDetailsRequest { SequenceNumber = 1, SiteId = 5 }.GetRequestMessage(ProtocolVersion));
            var controller = new ControllerDetailsResponse();
            // After sequence 1 and site 5, the 00 status byte is Success. The two bytes 03 6A
            // yield both the controller protocol version 2 and the type THIRTEEN.
            controller.MergeFrom(Frame(MessageType.ControllerDetails, "01 00 05 00 03 6A"), ProtocolVersion);
            Assert.Equal(ControllerStatus.Success, controller.Status);
            Assert.Equal(2, controller.ControllerDetails.ProtocolVersion);
            Assert.Equal(TlcType.THIRTEEN, controller.ControllerDetails.ControllerType);
            Assert.Equal("AWA Delta-4", controller.ControllerDetails.ControllerType.GetTlcTypeName());

            // A page byte of 0-15 means success; status codes above 0x90 are read as 0x90.
            Assert.Equal(Hex("00 06 09 01 00 05 02 10"), new ControllerMemoryRequest { SequenceNumber = 1, SiteId = 5, ControllerPage = 2, OffsetWithinPage = 16 }.GetRequestMessage(ProtocolVersion));
            // The memory read shares type byte 09 with controller details. Here the byte after the
            // site (07) is a page within 0-15, so the status is Success, followed by offset 0x10 =
            // 16 and value 0x2A = 42.
            var memory = new ControllerMemoryResponse();
            memory.MergeFrom(Frame(MessageType.ControllerDetails, "01 00 05 07 10 2A"), ProtocolVersion);
            Assert.Equal((ControllerStatus.Success, 7, 16, 42), (memory.Status, (int)memory.ControllerPage, (int)memory.OffsetWithinPage, (int)memory.Value));
            var failed = new ControllerMemoryResponse();
            // A3 is above 0x90, so the status is read as 0x90, and the frame carries no page,
            // offset or value after it.
            failed.MergeFrom(Frame(MessageType.ControllerDetails, "01 00 05 A3"), ProtocolVersion);
            Assert.Equal((ControllerStatus)0x90, failed.Status);

            // Length 0x0C = 12 counts the type byte, sequence 1, session 2, a zero byte and the
            // eight characters of SQL, sent with no terminator.
            Assert.Equal(Hex("00 0C 0B 01 02 00").Concat(Ascii("SELECT 1")), new DatabaseQueryRequest("SELECT 1") { Sequence = 1, Session = 2 }.GetRequestMessage(ProtocolVersion));
            var headings = new DatabaseQueryResponse();
            // Response byte 01 means column headings, and the text after it is split at vertical
            // tab (0x0B) characters.
            headings.MergeFrom(Frame(MessageType.DatabaseQuery, "01 02 01", Ascii("Region\vSite")), ProtocolVersion);
            Assert.Equal(QueryResponseType.ColumnHeadings, headings.ResponseType);
            Assert.Equal(new[] { "Region", "Site" }, headings.Result);
            var row = new DatabaseQueryResponse();
            // Byte 40 decodes to Success with the last-record flag set.
            row.MergeFrom(Frame(MessageType.DatabaseQuery, "01 02 40", Ascii("R1\v5")), ProtocolVersion);
            Assert.Equal(QueryResponseType.Success, row.ResponseType);
            Assert.True(row.IsLastRecord);
            Assert.Equal(new[] { "R1", "5" }, row.Result);
        }

        [Fact]
        public void L4_SiteGraphicsRequestAndResponseWithRecords()
        {
            Assert.Equal(Hex("00 04 0C 00 00 05"), new SiteGraphicsRequest { SiteId = 5 }.GetRequestMessage(ProtocolVersion));

            // After status 00 and site word 00 05, records follow back to back with no count, each
            // opened by its type byte: location, street, signal group, phase and detector. Text
            // fields end with '%' (0x25).
            byte[] frame = Frame(MessageType.SiteGraphics, "00 00 05",
                "01", Ascii("SUBURB%DIV%A1%"),
                "06 60", Ascii("MAIN ST%"),
                "04 40 70 3F 41 41 44",
                "05", Ascii("A "), "60 61 25", Ascii("B "), "61 25",
                "07 40 40 60 48");
            var response = new SiteGraphicsResponse();
            response.MergeFrom(frame, ProtocolVersion);

            Assert.Equal(SiteGraphicsResponseStatus.OK, response.Status);
            Assert.Equal(5, response.SiteId);
            // The location text is split at '%', and the second field, DIV, is the RTA division.
            Assert.Equal("DIV", ((SiteGraphicsLocationRecord)response.Data[SiteGraphicsRecordType.Location]).RtaDivision);
            var street = Assert.Single(((SiteGraphicsStreetRecord)response.Data[SiteGraphicsRecordType.Street]).StreetList);
            Assert.Equal((1, "MAIN ST"), (street.IndexNumber, street.StreetName));
            var groups = ((SiteGraphicsSignalGroupRecord)response.Data[SiteGraphicsRecordType.SignalGroup]).SignalGroups;
            Assert.Equal(new[] { (1, 1, 3), (2, 2, 4) }, groups.Select(g => (g.SignalGroupNumber, g.EntryArmNumber, g.ExitArmNumber)));
            Assert.Equal(SignalGroupDirectionType.Pedestrian, groups[1].Type);
            var phases = ((SiteGraphicsPhaseRecord)response.Data[SiteGraphicsRecordType.Phase]).Phases;
            Assert.Equal(new[] { Phase.A, Phase.B }, phases.Select(p => p.PhaseType));
            // Phase A lists 60 61 before its '%' terminator, decoded as signal groups 1 and 2,
            // while phase B lists only 61.
            Assert.Equal(new[] { 1, 2 }, phases[0].SignalGroupsAccociated);
            // The detector record is the last one: the record loop runs up to the end of the frame.
            var detector = Assert.Single(((SiteGraphicsDetectorRecord)response.Data[SiteGraphicsRecordType.Detector]).Detectors);
            Assert.Equal((1, 1, 1, 5), (detector.DetectorNumber, detector.ArmNumber, detector.LaneNumber, detector.DetectorPosition));
        }

        [Fact]
        public void L5_SiteStatusRequestAcknowledgeDataPhaseChangeAndSubsystemStatus()
        {
            var subscribe = new SiteStatusRequest { RequestType = SiteStatusRequestType.SubscribeToSiteStatus, RequestSubType = SiteStatusRequestSubType.RequestAllSites };
            subscribe.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SiteStatus);
            subscribe.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.StageCountdownDelta);
            // Both data options are packed into the bytes after the type. A request for all sites
            // carries no site list, so the length stays 4.
            Assert.Equal(Hex("00 04 0D 12 01 80"), subscribe.GetRequestMessage(ProtocolVersion));
            var poll = new SiteStatusRequest { RequestType = SiteStatusRequestType.NormalTLC, RequestSubType = SiteStatusRequestSubType.TLC_Normal };
            poll.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.StatusMessage);
            poll.Sites.Add(new SiteDataTypes { SiteId = 5 });
            // Naming one site appends its id word 00 05, so the length grows to 6.
            Assert.Equal(Hex("00 06 0D 03 00 01 00 05"), poll.GetRequestMessage(ProtocolVersion));

            // A leading FF FF marks an acknowledge rather than status data. The rest reads as
            // lists of a kind byte, a count and that many site words: kind 01 names unknown site 9
            // and kind 02 names inaccessible site 10.
            byte[] ack = Frame(MessageType.SiteStatus, "FF FF 01 01 00 09 02 01 00 0A");
            Assert.True(SiteStatusAcknowledgeResponse.IsSiteStatusAcknowledge(ack));
            Assert.False(SiteStatusDataResponse.IsSiteStatusData(ack));
            var acknowledge = new SiteStatusAcknowledgeResponse();
            acknowledge.MergeFrom(ack, ProtocolVersion);
            Assert.Equal(new ushort[] { 9 }, acknowledge.UnknownSites);
            Assert.Equal(new ushort[] { 10 }, acknowledge.InaccesibleSites);

            // Body: timestamp word 00 64 = 100, site word 00 05, then the byte 07 and the three
            // blocks that fill the status, alarm, plan, facility and phase fields checked below.
            byte[] data = Frame(MessageType.SiteStatus, "00 64 00 05 07", "89 80 00 00 04 01 01 00 00 02", "43 49 01", "68 14 80 0F 00 01");
            Assert.True(SiteStatusDataResponse.IsSiteStatusData(data));
            var status = new SiteStatusDataResponse();
            status.MergeFrom(data, ProtocolVersion);
            Assert.Equal(100, status.TimeStamp);
            var site = Assert.Single(status.SiteStatusDataList);
            Assert.Equal(5, site.SiteId);
            Assert.True(site.SiteStatus.Dwell);
            Assert.Equal(PlannedLampStatusType.Amber, site.SiteStatus.PlannedLampStatus);
            Assert.Equal(StoredLinkMode.Remote, site.SiteStatus.StoredLinkMode);
            Assert.Equal(new[] { AlarmType.PF, AlarmType.DA }, site.SiteStatus.AlarmDetails.Alarms);
            Assert.Equal(new ushort[] { 2 }, site.SiteStatus.AlarmDetails.DetectorAlarmsDetails.AlarmsForVehicleDetectors);
            Assert.Equal(new ushort[] { 1 }, site.SiteStatus.AlarmDetails.DetectorAlarmsDetails.AlarmsForPushButtons);
            Assert.Equal((3, 2), (site.PlanNumbers.SplitPlanNumber, site.PlanNumbers.OffsetPlanNumber));
            Assert.Equal((1, ControllerMode.Masterlink, true), (site.SpecialFacilities.Yplus, site.SpecialFacilities.ControllerMode, site.SpecialFacilities.SplitPlanLocked));
            Assert.Equal((Phase.C, (PhaseInterval)2, 20), (site.PhaseData.CurrentPhase, site.PhaseData.CurrentPhaseInterval, (int)site.PhaseData.ElapsedPhaseTime));
            Assert.Equal((Phase.D, 15), (site.PhaseTimes.NextPhase, site.PhaseTimes.RemainingPhaseTime));
            Assert.True(site.PhaseStatus[PhaseStatus.IN_PHASE_DWELL]);

            // FF FE marks a phase change. Site 00 05 follows, then 4A encodes phase B together
            // with the change flag, and 03 is the green lamp status.
            byte[] change = Frame(MessageType.SiteStatus, "FF FE 00 05 4A 03");
            Assert.True(SiteStatusPhaseChangeResponse.IsSiteStatusPhaseChange(change));
            var phaseChange = new SiteStatusPhaseChangeResponse();
            phaseChange.MergeFrom(change, ProtocolVersion);
            var entry = Assert.Single(phaseChange.SiteStatusPhaseChangeList);
            Assert.Equal((5, Phase.B, true, LampStatus.Green), (entry.SiteId, entry.PhaseData.CurrentPhase, entry.PhaseData.PhaseChangeOccurrence, entry.LampStatus));

            var subsystemRequest = new SubsystemStatusRequest { TimeStampFlag = true };
            // Region 10 plus the timestamp flag yields the four body bytes 02 02 01 02, and the
            // length counts those plus the type.
            subsystemRequest.SetRegions(new[] { 10 });
            Assert.Equal(Hex("00 05 0E 02 02 01 02"), subsystemRequest.GetRequestMessage(ProtocolVersion));
            // This response is parsed by its constructor from the frame and a start offset of 0,
            // not by MergeFrom.
            var subsystem = new SubsystemStatusResponse(Frame(MessageType.SubsystemStatus, "02 00 00 01 04 00 00 55 00 00 C0 00 00 5A 00 64 45 00 82 00 00 00 07 81 00 03 09"), 0);
            Assert.Equal(SubsystemStatusResponse.SubType.Data, subsystem.subtype);
            Assert.Equal((1, 4, 85), (subsystem.RegionNumber, subsystem.SubsystemNumber, subsystem.DegreeOfSaturation));
            Assert.Equal((90, 100, true), (subsystem.ActiveCycleLength, subsystem.RequiredCycleLength, subsystem.ActiveCycleLengthLockFlag));
            Assert.Equal((5, true, 2, true), (subsystem.ActiveSubsystemPlan, subsystem.ActiveSubsystemPlanTrimFlag, subsystem.ActiveLinkPlan, subsystem.ActiveLinkPlanLockFlag));
            // Link is assembled as text from several frame fields, including the starting-offset
            // wording.
            Assert.Equal("7 A 3 (STARTING OFFSET)", subsystem.Link);
            Assert.Equal((1, true), (subsystem.MarriageDivorce, subsystem.MarriageDivorceLock));
        }

        [Fact]
        public void L6_CountsAndCongestion()
        {
            // The IDL request type is sent as a single 00 byte.
            Assert.Equal(Hex("00 02 0F 00"), new DetectorCountRequest(DetectorCountRequestType.IDL).GetRequestMessage(ProtocolVersion));
            var counts = new DetectorCountResponse();
            // 6C A6 39 05 is the packed date and time 2024-05-06 07:08:10, compared with no
            // time-zone conversion. Site 00 05 follows with 03 detectors, each a detector byte and
            // a count word. Counts FFFE and FFFF are markers that set the response type rather
            // than real counts.
            counts.MergeFrom(Frame(MessageType.DetectorCount, "00 6C A6 39 05 00 05 03 01 00 2A 02 FF FE 03 FF FF"), ProtocolVersion);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 10), counts.DateTime);
            var site = Assert.Single(counts.Sites);
            Assert.Equal(5, site.SiteId);
            Assert.Equal(new[] { (1, 42, DetectorResponseType.CountReceived), (2, 0xFFFE, DetectorResponseType.NoDataReceivedFromController), (3, 0xFFFF, DetectorResponseType.DetectorAlarm) },
                site.Detectors.Select(d => ((int)d.DetectorId, (int)d.Count, d.ResponseType)));

            Assert.Equal(Hex("00 02 10 01"), new CongestionRequest().GetRequestMessage(ProtocolVersion));
            var congestion = new CongestionResponse();
            // Subtype 01, then one uncongested site (5) and one congested site (6). Site 6's
            // closing byte 05 has bits 0 and 2 set, naming detectors 1 and 3.
            congestion.MergeFrom(Frame(MessageType.Congestion, "01 01 00 05 01 00 06 00 00 00 05"), ProtocolVersion);
            Assert.Equal(new ushort[] { 5 }, congestion.UncongestedSites);
            Assert.Equal(6, congestion.CongestedSites[0].SiteId);
            Assert.Equal(new ushort[] { 1, 3 }, congestion.CongestedSites[0].DetectorsCongested);

            Assert.Equal(Hex("00 04 10 03 00 05"), new DetectorCongestionIndexRequest { SiteIds = new[] { (ushort)5 }.ToList() }.GetRequestMessage(ProtocolVersion));
            var index = new DetectorCongestionIndexResponse();
            // After site 00 05, the bytes 01 1A yield a single detector whose byte 1A holds both
            // the saturation index 2 and the flow-ratio index 3.
            index.MergeFrom(Frame(MessageType.Congestion, "03 00 05 01 1A"), ProtocolVersion);
            var detector = Assert.Single(Assert.Single(index.DetectorsCongestion).DetectorsCongestionIndex);
            Assert.Equal(((DegreeOfSaturationIndex)2, (FlowRatioIndex)3), (detector.DegreeOfSaturationIndex, detector.FlowRatioIndex));
        }

        [Fact]
        public void L7_ControlCommandsAreEncodedAndIncidentPlanStatusDecoded()
        {
            var dwell = new DwellRequest { SequenceNumber = 1, UserId = 7, SiteId = 5 };
            // SetParameters takes type and value pairs. Phase letters are accepted in lower case,
            // alternates are a string of letters, and the duration is an int.
            dwell.SetParameters(new[]
            {
                Tuple.Create(DwellType.PREFERRED_DWELL_PHASE, (object)"b"),
                Tuple.Create(DwellType.ALTERNATE_DWELL_PHASE, (object)"AC"),
                Tuple.Create(DwellType.NO_SKIP, (object)true),
                Tuple.Create(DwellType.DWELL_DURATION, (object)60)
            });
            // Body: sequence 1, user 7, site 00 05, preferred phase B as 02, one byte 85 packing
            // the alternates A and C with no-skip, and duration 60 as 00 3C.
            Assert.Equal(Hex("00 09 14 01 07 00 05 02 85 00 3C"), dwell.GetRequestMessage(ProtocolVersion));

            var locks = new LocksAndTrimsRequest { SiteId = 5, UserId = 7 };
            locks.SetParameters(new[]
            {
                Tuple.Create(LocksAndTrimsType.SUBSYSTEM_PLAN, (object)3),
                Tuple.Create(LocksAndTrimsType.SUBSYSTEM_PLAN_LOCK_DURATION, (object)10)
            });
            // Built for host version 6.9.3 because the same request at ProtocolVersion is refused.
            // The lock duration 10 ends the body as 00 0A.
            Assert.Equal(Hex("00 0A 15 00 01 07 00 05 02 04 00 0A"), locks.GetRequestMessage("6.9.3"));

            var apply = new IncidentPlanRequest { Session = 1, UserId = 7 };
            apply.SetParameters(new[]
            {
                Tuple.Create(IncidentPlanType.ACTIVE, (object)"ON"),
                Tuple.Create(IncidentPlanType.INCIDENT_PLAN_ID, (object)"12"),
                Tuple.Create(IncidentPlanType.ON_ACTION, (object)"120 close ramp"),
                Tuple.Create(IncidentPlanType.OFF_ACTION, (object)"121"),
                Tuple.Create(IncidentPlanType.DURATION, (object)"30")
            });
            // Only the leading number of each action string is kept: "120 close ramp" becomes 00
            // 78 and "121" becomes 00 79. The plan id 12 is the doubleword 00 00 00 0C and
            // duration 30 is 00 1E.
            Assert.Equal(Hex("00 0E 19 01 04 07 00 78 00 00 00 0C 00 79 00 1E"), apply.GetRequestMessage(ProtocolVersion));
            // Inquire status carries session 0, action code 0x18 and user byte 07, with no plan
            // fields.
            Assert.Equal(Hex("00 04 19 00 18 07"), new IncidentPlanRequest { ActionType = IncidentPlanActionType.InquireStatus, UserId = 7 }.GetRequestMessage(ProtocolVersion));

            var plans = new IncidentPlanResponse();
            // After session 1 comes byte 12, a last status-update message. Then the plan id
            // doubleword 12, status byte 01 (active) and duration word 30.
            plans.MergeFrom(Frame(MessageType.IncidentPlan, "01 12 00 00 00 0C 01 00 1E"), ProtocolVersion);
            Assert.Equal((1, true, IncidentPlanResponseType.StatusUpdate), (plans.Session, plans.IsLastMessage, plans.ResponseType));
            var plan = Assert.Single(plans.IncidentPlanList);
            Assert.Equal((12u, true, 30), (plan.IncidentPlanId, plan.Status.IncidentPlanStatusFlag, (int)plan.Duration));

            var acknowledge = new AlarmRequest(AlarmRequestType.AcknowledgeAlarm) { UserId = 7 };
            acknowledge.AlarmIds.Add(0x01020304);
            // The alarm id is written big-endian at the end of the body, so 0x01020304 becomes 01
            // 02 03 04.
            Assert.Equal(Hex("00 0A 1A 02 07 00 00 00 01 02 03 04"), acknowledge.GetRequestMessage(ProtocolVersion));
            // Connecting to the alarm manager sends only its subtype byte 01.
            Assert.Equal(Hex("00 02 1A 01"), new AlarmRequest(AlarmRequestType.ConnectToAlarmManager).GetRequestMessage(ProtocolVersion));
        }

        [Fact]
        public void L8_FileTransferWritesTheFile()
        {
            // A fresh name per run keeps repeated or parallel runs from sharing the file written
            // under Log.
            string name = $"test-{Guid.NewGuid():N}.lx";
            var open = new FileRequest { FileType = FileType.LOG, FileName = name };
            // After the length word come type 1C, fifteen zero bytes, then the name with no
            // terminator.
            Assert.Equal(Hex("1C").Concat(new byte[15]).Concat(Ascii(name)), open.GetRequestMessage(ProtocolVersion).Skip(2));
            // Building the request stores the name in the shared FileResponse.Instance, which the
            // later replies use to know which file to write.
            Assert.Equal(name, FileResponse.Instance.FileName);
            try
            {
                // The open reply gives request type Read and file handle 3.
                FileResponse.Instance.MergeFrom(Frame(MessageType.File, "00 00 00 03 00 00 00 00 00 00 05 00 00 00 00"), ProtocolVersion);
                Assert.Equal((FileRequestType.Read, (byte)3), (FileResponse.Instance.Reply.requestType, FileResponse.Instance.Reply.FileHandle));
                // The data reply with sequence 1 carries the five bytes HELLO that end up in the
                // file.
                FileResponse.Instance.MergeFrom(Frame(MessageType.File, "00 01 00 03 80 00 05 00 00 00 00 00 00 00 00", Ascii("HELLO")), ProtocolVersion);
                Assert.Equal((FileRequestType.Read, (byte)1), (FileResponse.Instance.Reply.requestType, FileResponse.Instance.Reply.SequenceNumber));
                // The close reply ends reading, after which the data sits in the Log folder under
                // the chosen name.
                FileResponse.Instance.MergeFrom(Frame(MessageType.File, "01 01 00 03 80 00 00 00 00 00 00 00 00 00 00"), ProtocolVersion);
                Assert.Equal(FileRequestType.Close, FileResponse.Instance.Reply.requestType);
                Assert.False(FileResponse.Instance.IsReading);
                Assert.Equal("HELLO", File.ReadAllText("Log\\" + name));
            }
            finally
            {
                // Deleting in finally removes the file even when an assertion fails.
                File.Delete("Log\\" + name);
            }
        }

        [Fact]
        public void L9_Utilities()
        {
            Assert.Equal("site-5", ScatsUtils.GetSiteExternalId(5));
            // The site id parses back out of the external id built for it.
            Assert.Equal(5, "site-5".GetSiteIdFromExternalId());
            Assert.Equal("trafficdetector-5-2", ScatsUtils.GetDetectorExternalId(5, 2));
            // Phases are numbered from A = 1, so phase C gives 3.
            Assert.Equal("stage-5-3", ScatsUtils.GetPhaseExternalId(5, Phase.C));
            Assert.Equal("signalgroup-tram-5-2", ScatsUtils.GetSignalGroupExternalId(SignalGroupType.Tram, 5, 2));

            int value = 0;
            string text = null;
            // Parameters are NAME=value pairs separated by '!'. The text reader returns the raw
            // value, comma included.
            Assert.True(ScatsUtils.ReadParamInt("INT=12!SS=3!FCL=90,100", "SS", ref value));
            Assert.Equal(3, value);
            Assert.True(ScatsUtils.ReadParamText("INT=12!SS=3!FCL=90,100", "FCL", ref text));
            Assert.Equal("90,100", text);
            // Names must match whole, so SSX does not satisfy a lookup for SS and the call returns
            // false.
            Assert.False(ScatsUtils.ReadParamInt("SSX=4", "SS", ref value));

            Assert.Equal("BRARORO ITC-2", TlcType.THIRTY_SEVEN.GetTlcTypeName());
            // A type number with no name falls back to "Unknown (SCATS)".
            Assert.Equal("Unknown (SCATS)", ((TlcType)28).GetTlcTypeName());
            Assert.Equal("Detector alarm (DA)", AlarmType.DA.GetDescription());

            int position = 0;
            Assert.Equal(65, ScatsUtils.SixelDecodeWord(Hex("40 40"), ref position));
            // FF FE is read as a signed big-endian word, giving -2.
            Assert.Equal(-2, ScatsUtils.WordToShort(Hex("FF FE"), 0, out _));
            Assert.Equal(Hex("22 38"), ScatsUtils.TimeStampToWordBytes(new DateTime(2024, 1, 1, 12, 34, 56), false));
            // Doublewords are written big-endian.
            Assert.Equal(Hex("01 02 03 04"), ScatsUtils.UintToDoubleWordBytes(0x01020304));

            // Validation returns null for a valid value and a message otherwise: site 64999 passes
            // while site 0 fails.
            Assert.Null(ScatsValidation.SiteIdValidation(64999, true));
            Assert.NotNull(ScatsValidation.SiteIdValidation(0, true));
            Assert.NotNull(ScatsValidation.RegionNameValidation("REGION7", true));
            // 0xFFFF lies outside 0-900 but passes because it is the named special value.
            Assert.Null(ScatsValidation.RangeAndSpecificValueValidation(0xFFFF, 0, 900, 0xFFFF, "duration"));
        }
    }
}
