/*
 * Pins single decoding and encoding details of the message library, each through one request or
 * response built with the shared Bytes helpers. Most tests parse a frame with a response's
 * MergeFrom and check the fields it sets. Others check that a request's date bytes read back
 * unchanged, or that a two-digit host version passes the gate. The line-record theory runs the
 * parse on a worker task under a timeout, so a parse that never ends fails instead of hanging the
 * run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using Xunit;
using static ScatsMessageLib.Tests.Bytes;

namespace ScatsMessageLib.Tests
{
    /// <summary>
    /// One test per mended slip; each failed before its mend.
    /// </summary>
    public class SlipTests
    {
        [Fact]
        public void SpecialFacilitiesBit3IsZminus()
        {
            var response = new SiteStatusDataResponse();
            // The special-facilities byte 08 has only bit 3 set, which must land in Zminus while
            // Zplus stays 0.
            response.MergeFrom(Frame(MessageType.SiteStatus, "00 64 00 05 02 43 08 00"), ProtocolVersion);
            var facilities = Assert.Single(response.SiteStatusDataList).SpecialFacilities;
            Assert.Equal((0, 1), (facilities.Zplus, facilities.Zminus));
        }

        [Theory]
        [InlineData("C0 A8 01 0A", "192.168.1.10")]
        [InlineData("0A 00 00 01", "10.0.0.1")]
        public void RegionIpAddressIsDottedDecimal(string ip, string expected)
        {
            var response = new RegionDetailsResponse();
            // Each of the four address bytes is printed as unsigned decimal, so C0 becomes 192.
            response.MergeFrom(Frame(MessageType.RegionDetails, "03 12 06", Ascii("REG1\0\0"), "00 00", ip, "1F 90"), ProtocolVersion);
            Assert.Equal(expected, response.IpAddress);
        }

        [Fact]
        public void DateTimeDoubleWordRoundTrips()
        {
            var dateTime = new DateTime(2024, 5, 6, 7, 8, 10);
            byte[] request = new EventLogRequest { DateTime = dateTime, TextMessage = "x" }.GetRequestMessage(ProtocolVersion);
            // Bytes 4 to 7 hold the packed date and time. Decoding them with
            // DateTimeKind.Unspecified must return the original value exactly.
            Assert.Equal(Hex("6C A6 39 05"), request[4..8]);
            Assert.Equal(dateTime, ScatsUtils.DoubleWordToDataTime(request, 4, out _, DateTimeKind.Unspecified));
        }

        [Fact]
        public void SqlErrorMessageIsReadToTheFrameEnd()
        {
            var response = new DatabaseQueryResponse();
            // The error text has no terminator, so it runs from after response byte 02 to the end
            // of the frame.
            response.MergeFrom(Frame(MessageType.DatabaseQuery, "01 02 02", Ascii("BAD SQL")), ProtocolVersion);
            Assert.Equal("BAD SQL", response.SqlErrorMessage);
        }

        [Fact]
        public void RampMeteringDetectorsAreReadFromTheirWords()
        {
            var response = new RampMeteringSystemResponse();
            // The two words after the detector count 02 are the detectors: 0C 64 reads as
            // occupancy 100 with count 3, and 00 FF marks a faulty one.
            response.MergeFrom(Frame(MessageType.RampMetering, "01 09 00 00 05 0A 02 0C 64 00 FF"), ProtocolVersion);
            var station = Assert.Single(response.Stations);
            Assert.Equal(5, station.RampControllerSiteId);
            Assert.Equal(2, station.Detectors.Count);
            Assert.Equal((100, 3, false), (station.Detectors[0].Occupancy, station.Detectors[0].Count, station.Detectors[0].IsFaulty));
            Assert.True(station.Detectors[1].IsFaulty);
        }

        [Fact]
        public void AnttsExtendedTagFlagComesFromTheTimestampWord()
        {
            var response = new AnttsResponse();
            // The extended-tag flag is taken from the word 88 09, so the eight bytes after tag id
            // 7 are read as extending data.
            response.MergeFrom(Frame(MessageType.Antts, "01 88 09 00 05 00 00 00 07 01 02 03 04 05 06 07 08"), ProtocolVersion);
            var tag = Assert.Single(response.Tags);
            Assert.Equal((5, 7u), (tag.SiteId, tag.TagId));
            Assert.Equal(Hex("01 02 03 04 05 06 07 08"), tag.ExtendingTagData);
        }

        [Fact]
        public void IncidentPlanActionListsAreSplitAtEachNul()
        {
            var response = new IncidentPlanResponse();
            // Each list is "number:" or "number:time", then actions split at NUL, with ';'
            // separating an action from its comment. A double NUL ends a source, and "Region
            // NORTH:" gives the region source and name.
            response.MergeFrom(Frame(MessageType.IncidentPlan, "01 02", Ascii("Central: 31:\0ACT1;note\0ACT2\0\0Region NORTH: 41:5\0ACT3\0\0")), ProtocolVersion);
            Assert.Equal(2, response.ActionData.Count);
            var central = Assert.Single(response.ActionData[0].ActionList);
            Assert.Equal((SourceType.CentralManager, 31), (response.ActionData[0].SourceType, central.ActionListNumber));
            Assert.Equal(new[] { ("ACT1", "note"), ("ACT2", null) }, central.Actions.Select(a => (a.Action, a.Comment)));
            var region = Assert.Single(response.ActionData[1].ActionList);
            Assert.Equal((SourceType.Region, "NORTH", 41, 5), (response.ActionData[1].SourceType, response.ActionData[1].RegionName, region.ActionListNumber, region.TimeConstraint));
            Assert.Equal("ACT3", Assert.Single(region.Actions).Action);

            // A list with no actions ends at the NUL after its number; the next list follows.
            response.MergeFrom(Frame(MessageType.IncidentPlan, "01 02", Ascii("Central: 30:\0\031:\0ACT1\0\0")), ProtocolVersion);
            Assert.Equal(new[] { 0, 1 }, response.ActionData[0].ActionList.Select(l => l.Actions.Count));
        }

        [Fact]
        public void AlarmRecordsStartAtTheirDeclaredLength()
        {
            var response = new AlarmResponse();
            // The first record opens with its length word 00 16, and the second record, id 2, is
            // located from that length rather than by scanning past the remarks.
            response.MergeFrom(Frame(MessageType.Alarm, "00 16 00 00 00 01 6C A6 39 05 00 00 00 00 6C A6 39 05 01 00 00", Ascii("AB\0"), "04 00 00 00 02"), ProtocolVersion);
            Assert.Equal(new uint[] { 1, 2 }, response.Alarms.Select(a => a.AlarmId));
            Assert.Equal("AB", response.Alarms[0].Remarks);
        }

        [Fact]
        public void ExtendedRegionControlModeIsAWord()
        {
            var response = new ExtendedRegionDetailsResponse();
            // Bytes 08 00 after the name are the control mode read as one word, which sets the
            // test-region flag and keeps the IP at its place.
            response.MergeFrom(Frame(MessageType.ExtendedRegionDetails, "03 12 06", Ascii("REG1\0\0"), "08 00 C0 A8 01 0A 1F 90 00 00 00 00 00 00 00"), ProtocolVersion);
            Assert.Equal((true, "192.168.1.10"), (response.TestRegion, response.IpAddress));
        }

        [Theory(Timeout = 5000)]
        [InlineData(SiteGraphicsRecordType.DetectorFeeder)]
        [InlineData(SiteGraphicsRecordType.RailwayLine)]
        public async Task LineRecordsEndAtATailTooShortForAPoint(SiteGraphicsRecordType type)
        {
            var response = new SiteGraphicsResponse();
            // The bytes left after the '%' are too few for another point and must end the line
            // record.
            byte[] frame = Frame(MessageType.SiteGraphics, "00 00 05", ((int)type).ToString("X2") + " 41 60 60 60 25 60 60");
            // Running the parse on a worker task lets the five-second Timeout fail the test if the
            // record loop never ends.
            await Task.Run(() => response.MergeFrom(frame, ProtocolVersion));
            Assert.Equal(type, Assert.Single(response.Data).Key);
        }

        [Fact]
        public void HostVersionsCompareByNumber()
        {
            // The host version is compared by number: as text, "10" would sort before single-digit
            // majors and the request would be refused.
            Assert.Equal(Hex("00 01 07"), new RegionDetailsRequest().GetRequestMessage("10.0.1"));
        }
    }
}
