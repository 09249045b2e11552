/*
 * Drives the service's asset alignment end to end: the fake SCATS in ServiceFixture answers with
 * regions and a regslots site table, and the tests watch the broker topics and the log files for
 * the requests, adds and deletes that follow. The fixture is shared by the Service collection, so
 * each test uses its own sites, records topics from the point it cares about, and restores any
 * setting it changes. Waits poll a recorder or a file until a condition holds or the timeout ends.
 * The helpers at the bottom build site graphics frames, filter recorded requests by type and
 * external id, and read log lines even while a file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using StackExchange.Redis;
using Xunit;

namespace ScatsAdapter.Tests
{
    /// <summary>
    /// Asset alignment (S3-S5) through the running service: SCATS answers the queries from the data
    /// set here, and the alignment repeats every AskTlcAnagraphicInterval (5 s in the test settings).
    /// Sites 101-150, regions 1 and 2.
    /// </summary>
    [Collection("Service")]
    public class AssetAlignmentTests
    {
        /// <summary>
        /// Header row of the regslots table: each data row gives site number, subsystem,
        /// description and communication type in this order.
        /// </summary>
        private static readonly string[] Headings = { "intno", "ssno", "Descrip", "comtype" };

        private readonly ServiceFixture fixture;

        public AssetAlignmentTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void S3_SiteListAsksEachSiteForDetailsAndGraphicsAndLogsTheSites()
        {
            // Region 1 named NORTH holds site 101 in subsystem 1 and site 102 in subsystem 2.
            fixture.Scats.Regions[1] = ("NORTH", new (ushort, byte)[] { (101, 1), (102, 2) });
            fixture.Scats.Tables["regslots"] = new[] { Headings, new[] { "101", "1", "MAIN ST", "4" }, new[] { "102", "2", "PARK RD", "0" } };
            // Recording starts before Connect, so the requests of the first alignment are not
            // missed.
            var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);
            fixture.Connect();

            foreach (var type in new[] { MessageType.ControllerDetails, MessageType.SiteGraphics })
            {
                foreach (int site in new[] { 101, 102 })
                {
                    // Every one of the four site and type pairs must be requested at least once
                    // within 15 seconds.
                    Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => IsRequest(r, type, site), 1, 15));
                }
            }
            // The log line quotes the description, adds an empty quoted field, and ends with the
            // comtype, so row 102, 2, PARK RD, 0 becomes 102,2,"PARK RD","",0.
            var sites = SitesLog(lines => lines.Contains("102,2,\"PARK RD\",\"\",0"));
            Assert.Contains("101,1,\"MAIN ST\",\"\",4", sites);
        }

        [Fact]
        public void ReadSites_SkipsIncompleteAndInvalidRowsAndConsecutiveRepeats()
        {
            // The rows are a valid 103, the same 103 again right after it, a site number that is
            // not numeric, a row with only two fields, and a valid 105.
            fixture.Scats.Tables["regslots"] = new[] { Headings, new[] { "103", "1", "A", "4" }, new[] { "103", "1", "A", "4" },
                new[] { "1x4", "1", "B", "4" }, new[] { "104", "1" }, new[] { "105", "1", "C", "4" } };
            var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);
            fixture.Connect();

            // Site 105 is the last row, so its request shows the whole list has been read.
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => IsRequest(r, MessageType.ControllerDetails, 105), 1, 15));
            var sites = SitesLog(lines => lines.Any(l => l.StartsWith("105,")));
            // The repeated 103 row must give one log line, not two.
            Assert.Single(sites, l => l.StartsWith("103,"));
            Assert.DoesNotContain(sites, l => l.StartsWith("1x4") || l.StartsWith("104,"));
        }

        [Fact]
        public void ReadSites_DeletesRegisterSitesMissingFromTheListOnlyWithDeleteAnagraphic()
        {
            // Site 150 is put in the register but is absent from the list, which holds only site
            // 106.
            AddController(150);
            fixture.Scats.Tables["regslots"] = new[] { Headings, new[] { "106", "1", "D", "4" } };
            // The fixture's setting is shared by the collection, so its value is kept here and
            // restored in the finally block.
            bool deleteAnagraphic = fixture.Config.DeleteAnagraphic;
            try
            {
                fixture.Config.DeleteAnagraphic = true;
                var assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
                fixture.Connect();
                // With the flag on, the register site missing from the list must be sent as a
                // delete.
                Assert.Contains("site-150", WaitSent(assetManager, RequestType.Delete, "site-150").Select(a => a.ExternalId));

                // The next list comes a whole interval later; two lists read, the first one entirely with the flag off.
                fixture.Config.DeleteAnagraphic = false;
                // New recorders, so the delete sent under the flag does not count against the
                // check below.
                assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
                var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);
                // Waiting for two ControllerDetails requests for 106 means two further lists are
                // read, up to 20 seconds in all.
                Assert.Equal(2, requests.WaitFor<ScatsMessageContainer>(r => IsRequest(r, MessageType.ControllerDetails, 106), 2, 20).Count);
                Assert.DoesNotContain(Sent(assetManager, RequestType.Delete), a => a.ExternalId == "site-150");
            }
            finally
            {
                fixture.Config.DeleteAnagraphic = deleteAnagraphic;
            }
        }

        [Fact]
        public void S4_SiteGraphicsOfARegisteredControllerAddItsSignalGroupsPhasesDetectorsAndStation()
        {
            AddController(110);
            fixture.Connect();
            // From the second alignment on (FirstAlign cleared) a new detector of an unknown station also
            // gets the OMNIA database fix: no SQL Server runs here, so it fails, is logged, and the adds go on.
            Assert.True(fixture.Requests.WaitFor<ScatsMessageContainer>(r => ScatsUtils.GetMessageType(r.Data) == MessageType.RegionDetails, 2, 15).Count >= 2);
            var assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
            string assetsLog = fixture.Config.LogPath + "ScatsAssets.log";
            // The line count taken now lets the check below skip lines the log held before this
            // frame.
            int logged = ReadLines(assetsLog).Count;

            fixture.PublishFrame(Graphics(110));

            // Two signal groups, one phase, one station and two detectors, all of site 110.
            var expected = new[] { "signalgroup-vehicular-110-1", "signalgroup-pedestrian-110-1", "stage-110-1",
                "110-1-5", "trafficdetector-110-1", "trafficdetector-110-2" };
            // Only ids containing 110 are compared, since other tests' assets may be in the same
            // recording.
            var sent = WaitSent(assetManager, RequestType.Add, expected).Select(a => a.ExternalId).Where(id => id.Contains("110"));
            Assert.Equal(expected.OrderBy(id => id), sent.OrderBy(id => id));
            // Five lines, not six, are awaited, because the station id 110-1-5 has no -110- in it.
            var log = ServiceFixture.Wait(() => ReadLines(assetsLog).Skip(logged).ToList(), lines => lines.Count(l => l.Contains(" ADD ") && l.Contains("-110-")) >= 5);
            // Each id must appear in an ADD line between spaces, so a longer id cannot match a
            // shorter one.
            Assert.All(expected, id => Assert.Contains(log, l => l.Contains(" ADD ") && l.Contains(" " + id + " ")));
        }

        [Fact]
        public void SentAssetsWaitForTheAssetManagerBeforeTheyAreSentAgain()
        {
            AddController(112);
            AddController(113);
            fixture.Connect();
            var assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
            fixture.PublishFrame(Graphics(112));
            // The first frame of site 112 must be fully sent before the repeat, so the repeat is
            // judged against assets already sent.
            WaitSent(assetManager, RequestType.Add, "stage-112-1");

            // The same frame again, then another site's: once that site's last agent has sent, the repeat is handled.
            assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
            fixture.PublishFrame(Graphics(112));
            fixture.PublishFrame(Graphics(113));
            WaitSent(assetManager, RequestType.Add, "stage-113-1");
            // Only the measurement station of 112 may be sent again; any other 112 asset in the
            // new recording means the repeat was not held back.
            Assert.DoesNotContain(Sent(assetManager, RequestType.Add), a => a.ExternalId.Contains("-112-") && a.Type != AssetType.TrafficMeasurementStation);

            // The asset manager refuses the phase: the next frame sends it again, and only it.
            assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
            // The third incoming topic carries asset manager responses; this one rejects the phase
            // stage-112-1.
            fixture.Broker.Send(fixture.Config.MessageBrokerIncomingTopics[2], new Response
            {
                Status = ResponseStatusType.RespRejected,
                Content = new AssetCollection(new[] { new Asset { ExternalId = "stage-112-1", Type = AssetType.Phase } })
            });
            // Up to ten frames, each with a one-second wait, until stage-112-1 shows up as an add
            // in the recording.
            for (int i = 0; i < 10 && !Sent(assetManager, RequestType.Add).Any(a => a.ExternalId == "stage-112-1"); i++)
            {
                fixture.PublishFrame(Graphics(112));
                WaitSent(assetManager, RequestType.Add, 1, "stage-112-1");
            }
            // The resend must carry the rejected phase alone, with no other 112 asset except the
            // station.
            Assert.Equal(new[] { "stage-112-1" }, Sent(assetManager, RequestType.Add)
                .Where(a => a.ExternalId.Contains("-112-") && a.Type != AssetType.TrafficMeasurementStation).Select(a => a.ExternalId));
        }

        [Fact]
        public void S5_SiteWithRegionSiteDetailsAndGraphicsGetsItsControllerAdded()
        {
            // Region 2 named SOUTH holds site 120 in subsystem 3.
            fixture.Scats.Regions[2] = ("SOUTH", new (ushort, byte)[] { (120, 3) });
            fixture.Scats.Tables["regslots"] = new[] { Headings, new[] { "120", "3", "RING RD", "4" } };
            var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);
            var assetManager = fixture.Record(fixture.Config.MessageBrokerTopicSendToAssetManager);
            // The register log is read from FileLogger.Folder, not from the adapter's LogPath.
            string registerLog = Path.Combine(FileLogger.Folder, "ASSET_MANAGER.log");
            int logged = ReadLines(registerLog).Count;
            fixture.Connect();
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => IsRequest(r, MessageType.ControllerDetails, 120), 1, 15));

            // Controller type 8, protocol version 1; graphics without records.
            fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.ControllerDetails, new byte[] { 0, 0, 120, (byte)ControllerStatus.Success, 1, 8 << 3 | 1 }));
            fixture.PublishFrame(Graphics(120, false));

            // The register update runs every 60 s.
            var add = WaitSent(assetManager, RequestType.Add, 70, "site-120").Single(a => a.ExternalId == "site-120");
            Assert.Equal((AssetType.TrafficLightController, "120", TlcType.EIGHT.GetTlcTypeName(), "RING RD"),
                (add.Type, add.Code, add.DeviceType, add.GetParameter("IntersectionDescription")?.ToString()));
            // Region and subsystem come from the region details and the site list, so they must
            // read 2 and 3.
            Assert.Equal((2, 3), (Convert.ToInt32(add.GetParameter("SCATS_REGION")), Convert.ToInt32(add.GetParameter("SCATS_SUB_SYSTEM"))));
            Assert.Contains(ReadLines(registerLog).Skip(logged), l => l.Contains("Add TLC 120 "));
        }

        private static bool IsRequest(ScatsMessageContainer request, MessageType type, int site)
        {
            // A request matches when its message type agrees and the word at offset 4 holds the
            // site.
            return ScatsUtils.GetMessageType(request.Data) == type && ScatsUtils.WordBytesToUshort(request.Data, 4) == site;
        }

        /// <summary>Writes a controller asset of this system into the status map, as the asset manager does.</summary>
        private void AddController(int site)
        {
            // The Uid prefix nsassets-tlc- keeps these controllers apart from the live- assets of
            // the live data tests.
            var asset = new Asset
            {
                Uid = "nsassets-tlc-" + site,
                ExternalId = ScatsUtils.GetSiteExternalId(site),
                Code = site.ToString(),
                SystemUid = fixture.Config.OmniaSystemUid,
                Type = AssetType.TrafficLightController
            };
            // The asset goes into the Redis hash Asset under its Uid, serialized with the
            // service's own JSON serializer.
            fixture.Resolver.Resolve<IConnectionMultiplexer>().GetDatabase()
                .HashSet("Asset", asset.Uid, fixture.Resolver.Resolve<IJsonSerializer>().Serialize(asset));
        }

        /// <summary>
        /// Site graphics: signal groups 1 (vehicles) and 2 (pedestrians), phase A with both, detectors 1
        /// and 2 on arm 1 at 5 m.
        /// </summary>
        private static byte[] Graphics(int site, bool records = true)
        {
            // Body layout: status byte, site word, then typed records, each a record type byte
            // followed by its data.
            var body = new List<byte> { (byte)SiteGraphicsResponseStatus.OK };
            body.AddRange(ScatsUtils.UshortToWordBytes((ushort)site));
            if (records)
            {
                body.Add((byte)SiteGraphicsRecordType.SignalGroup);
                body.AddRange(new byte[] { 0x40, 0x70, 0x3F, 0x41, 0x41, 0x44 });
                body.Add((byte)SiteGraphicsRecordType.Phase);
                body.AddRange(ScatsUtils.StringToBytes("A "));
                body.AddRange(new byte[] { 0x60, 0x61, 0x25 });
                body.Add((byte)SiteGraphicsRecordType.Detector);
                body.AddRange(new byte[] { 0x40, 0x40, 0x60, 0x48, 0x41, 0x40, 0x61, 0x48 });
            }
            return ScatsUtils.GetMessageBytes(MessageType.SiteGraphics, body.ToArray());
        }

        private static List<Asset> Sent(TopicRecorder recorder, RequestType type)
        {
            // Flattens the assets of every recorded request of the given type, so one list may
            // hold assets from several requests.
            return recorder.Messages<Request>().Where(r => r.Type == type).SelectMany(r => r.Content.Items).ToList();
        }

        private static List<Asset> WaitSent(TopicRecorder recorder, RequestType type, params string[] externalIds)
        {
            // Default timeout of 15 seconds.
            return WaitSent(recorder, type, 15, externalIds);
        }

        /// <summary>The assets sent in requests of that type, once they hold every one of the external ids (or on timeout).</summary>
        private static List<Asset> WaitSent(TopicRecorder recorder, RequestType type, int timeoutSeconds, params string[] externalIds)
        {
            // On timeout the last list read is returned, so callers assert on what is in it rather
            // than relying on the wait.
            return ServiceFixture.Wait(() => Sent(recorder, type), sent => externalIds.All(id => sent.Any(a => a.ExternalId == id)), timeoutSeconds);
        }

        /// <summary>The lines of ScatsSites.log, once they match (the file is written anew at each site list).</summary>
        private List<string> SitesLog(Func<List<string>, bool> match)
        {
            // Waiting on a match avoids reading the file while a list is still being written into
            // it.
            return ServiceFixture.Wait(() => ReadLines(fixture.Config.LogPath + "ScatsSites.log"), match);
        }

        private static List<string> ReadLines(string path)
        {
            try
            {
                // File.ReadAllLines throws IOException, or a type derived from it such as
                // FileNotFoundException, while the file is missing or locked.
                return File.ReadAllLines(path).ToList();
            }
            catch (IOException)
            {
                // A missing or busy file counts as empty, so the waits keep polling instead of
                // failing.
                return new List<string>();
            }
        }
    }
}
