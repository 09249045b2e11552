using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using Xunit;
using static ScatsMessageLib.Tests.Bytes;

namespace ScatsMessageLib.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the version gate and validation of requests, MergeFrom's
    /// swallowed failures, and the branches that pick what a request body holds.
    /// </summary>
    public class RuleTests
    {
        public static IEnumerable<object[]> RefusedRequests()
        {
            yield return new object[] { new DatabaseQueryRequest("SELECT 1"), "6.4.1", "not supported" };
            yield return new object[] { new LocksAndTrimsRequest { SiteId = 5, UserId = 7 }, ProtocolVersion, "not supported" };
            yield return new object[] { new LocksAndTrimsRequest { SiteId = 5, UserId = 7, MarriageDivorce = new MarriageDivorce { MarriageDivorceLockDuration = 30 } }, "6.9.3", "MarriageDivorceSelection" };
            yield return new object[] { new SiteGraphicsRequest { SiteId = 0 }, ProtocolVersion, "site id" };
            yield return new object[] { new DwellRequest { SequenceNumber = 1, UserId = 7, SiteId = 5, DwellDuration = 901 }, ProtocolVersion, "DwellDuration" };
            yield return new object[] { new RegisterServerRequest { NewMessageType1 = 100 }, ProtocolVersion, "NewMessageType1" };
            yield return new object[] { new AlarmRequest(AlarmRequestType.HideAlarm) { UserId = 7 }, ProtocolVersion, "AlarmIds not set" };
            yield return new object[] { new DetectorCongestionIndexRequest(), ProtocolVersion, "SiteIds not set" };
        }

        [Theory]
        [MemberData(nameof(RefusedRequests))]
        public void VersionGateAndValidationRaiseValidationException(ScatsRequest request, string version, string reason)
        {
            var exception = Assert.Throws<ValidationException>(() => request.GetRequestMessage(version));
            Assert.StartsWith($"Request {request.MessageType} not valid: ", exception.Message);
            Assert.Contains(reason, exception.Message);
        }

        [Fact]
        public void MergeFromLogsAndKeepsPropertiesOnWrongShortOrUnsupportedFrames()
        {
            byte[] region = Frame(MessageType.RegionDetails, "FF");
            var graphics = new SiteGraphicsResponse();
            graphics.MergeFrom(region, ProtocolVersion);
            graphics.MergeFrom(Hex("00 05 0C 00"), ProtocolVersion);
            graphics.MergeFrom(null, ProtocolVersion);
            Assert.Null(graphics.Data);
            Assert.Equal(0, graphics.SiteId);

            var query = new DatabaseQueryResponse();
            query.MergeFrom(Frame(MessageType.DatabaseQuery, "01 02 40 41"), "6.4.1");
            Assert.Null(query.Result);

            // A congestion reply of subtype 1 is not a congestion index reply.
            var index = new CongestionIndexResponse();
            index.MergeFrom(Frame(MessageType.Congestion, "01 00 00"), ProtocolVersion);
            Assert.Null(index.SitesCongestion);

            // Region 0 is refused before any field is set; region 255 ends the reply.
            var refused = new RegionDetailsResponse();
            refused.MergeFrom(Frame(MessageType.RegionDetails, "00 12 06"), ProtocolVersion);
            Assert.Equal(0, refused.RegionNumber);
            var last = new RegionDetailsResponse();
            last.MergeFrom(region, ProtocolVersion);
            Assert.Equal(255, last.RegionNumber);
            Assert.Null(last.ScatsVersion);

            // A phase record with no '%' runs off the end: the record error stops the parse.
            var broken = new SiteGraphicsResponse();
            broken.MergeFrom(Frame(MessageType.SiteGraphics, "00 00 05 05", Ascii("A "), "60 61 62"), ProtocolVersion);
            Assert.Equal(5, broken.SiteId);
            Assert.Empty(broken.Data);

            // A status other than OK carries no records.
            var notOk = new SiteGraphicsResponse();
            notOk.MergeFrom(Frame(MessageType.SiteGraphics, "01 00 05"), ProtocolVersion);
            Assert.Equal((SiteGraphicsResponseStatus)1, notOk.Status);
            Assert.Null(notOk.Data);
        }

        [Fact]
        public void RequestBodiesFollowTheirTypeFlags()
        {
            // Without a dwell phase the alternates and duration are cleared; permanent sends 0xFFFF.
            Assert.Equal(Hex("00 09 14 01 07 00 05 00 00 00 00"), new DwellRequest { SequenceNumber = 1, UserId = 7, SiteId = 5, AlternateDwellPhases = 3, DwellDuration = 60 }.GetRequestMessage(ProtocolVersion));
            Assert.Equal(Hex("00 09 14 01 07 00 05 01 00 FF FF"), new DwellRequest { SequenceNumber = 1, UserId = 7, SiteId = 5, PreferredDwellPhase = Phase.A, PermanentDwellDuration = true }.GetRequestMessage(ProtocolVersion));

            // Update and delete share action code 64 and differ by their sub-code.
            Assert.Equal(Hex("00 09 19 00 40 07 04 00 00 00 0C"), new IncidentPlanRequest { ActionType = IncidentPlanActionType.DELETE_PLAN, UserId = 7, IncidentPlanId = 12 }.GetRequestMessage(ProtocolVersion));
            // The action data request carries no user byte.
            Assert.Equal(Hex("00 07 19 00 00 00 00 00 00"), new IncidentPlanRequest { UserId = 7 }.GetRequestMessage(ProtocolVersion));

            // A region lock names the region and subsystem; the active link plan with the starting offset.
            var regionLock = new LocksAndTrimsRequest { RegionName = "REG1", SubsystemNumber = 4, UserId = 7 };
            regionLock.SetParameters(new[]
            {
                Tuple.Create(LocksAndTrimsType.LINK_PLAN_OFFSET_SELECTION, (object)" starting "),
                Tuple.Create(LocksAndTrimsType.LINK_PLAN_LOCK_DURATION, (object)30)
            });
            regionLock.LinkPlan.ActionType = LinkPlanActionType.ActiveLinkPlan;
            Assert.Equal(Hex("00 0F 15 00 00 07 52 45 47 31 00 00 04 04 81 00 00"), regionLock.GetRequestMessage("6.9.3"));

            // Per-site option words are sent only when the first site has options.
            var some = new SiteStatusRequest { RequestSubType = SiteStatusRequestSubType.RequestSomeSite };
            var site = new SiteDataTypes { SiteId = 5 };
            site.RequestDataOptions.Add(SiteStatusRequestDataOption.SignalFaults);
            some.Sites.Add(site);
            some.Sites.Add(new SiteDataTypes { SiteId = 6 });
            Assert.Equal(Hex("00 0A 0D 24 00 05 02 00 00 06 00 00"), some.GetRequestMessage(ProtocolVersion));
        }
    }
}
