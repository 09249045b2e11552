/*
 * Shows the message library end to end. It encodes two requests and prints them as hex, builds a
 * site graphics frame by hand, decodes it again, and prints each decoded record with the external
 * ids that ScatsUtils derives from the site and item numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace ScatsMessageLibExample
{
    /// <summary>
    /// Encodes two requests and decodes a hand-made site graphics response with the message library.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Given both to the request encoders and to MergeFrom, so the requests are built and the
        /// response is read for the same SCATS version.
        /// </summary>
        private const string Version = "6.8.1";

        public static void Main()
        {
            Print("RegionDetailsRequest", new RegionDetailsRequest().GetRequestMessage(Version));
            // Asks for site 5, the same site the hand-made response below carries.
            Print("SiteGraphicsRequest (site 5)", new SiteGraphicsRequest { SiteId = 5 }.GetRequestMessage(Version));

            // Body: status OK, site 5, then a street, a signal group, a phase and a detector record.
            var body = new List<byte> { 0, 0x00, 0x05 };
            // Each record opens with its type byte, which stays below 0x20 and so cannot be taken
            // for an entry byte of the record before it.
            body.Add((byte)SiteGraphicsRecordType.Street);
            body.Add(0x60); body.AddRange(ScatsUtils.StringToBytes("MAIN ST%"));
            body.Add(0x61); body.AddRange(ScatsUtils.StringToBytes("HIGH ST%"));
            body.Add((byte)SiteGraphicsRecordType.SignalGroup);
            body.AddRange(new byte[] { 0x40, 0x70, 0x3F });   // group 1: arm 1 to arm 3
            body.AddRange(new byte[] { 0x41, 0x41, 0x44 });   // group 2: arm 2 to arm 4, pedestrian
            body.Add((byte)SiteGraphicsRecordType.Phase);
            body.AddRange(ScatsUtils.StringToBytes("A ")); body.AddRange(new byte[] { 0x60, 0x61, 0x25 });
            body.Add((byte)SiteGraphicsRecordType.Detector);
            body.AddRange(new byte[] { 0x40, 0x40, 0x60, 0x48 }); // detector 1, arm 1, lane 1, 5 m
            // Wraps the body in a SiteGraphics frame; MergeFrom and GetMessageType read the whole
            // frame, not the bare body.
            byte[] frame = ScatsUtils.GetMessageBytes(MessageType.SiteGraphics, body.ToArray());
            Print("SiteGraphicsResponse frame", frame);

            var response = new SiteGraphicsResponse();
            // Afterwards SiteId, Status and Data, keyed by record type, hold what the frame
            // carried.
            response.MergeFrom(frame, Version);
            Console.WriteLine($"Decoded: type {ScatsUtils.GetMessageType(frame)}, site {response.SiteId}, status {response.Status}, records {string.Join(", ", response.Data.Keys)}");
            // Each Data entry is cast to the record class of its key; the body above supplies
            // exactly these four record types.
            foreach (var street in ((SiteGraphicsStreetRecord)response.Data[SiteGraphicsRecordType.Street]).StreetList)
            {
                Console.WriteLine($"  street {street.IndexNumber}: {street.StreetName}");
            }
            foreach (var group in ((SiteGraphicsSignalGroupRecord)response.Data[SiteGraphicsRecordType.SignalGroup]).SignalGroups)
            {
                // Only the pedestrian direction type becomes SignalGroupType.Pedestrian for the
                // external id; every other type, tram included, is passed as Vehicular.
                Console.WriteLine($"  signal group {group.SignalGroupNumber} ({ScatsUtils.GetSignalGroupExternalId(group.Type == SignalGroupDirectionType.Pedestrian ? SignalGroupType.Pedestrian : SignalGroupType.Vehicular, response.SiteId, group.SignalGroupNumber)}): arm {group.EntryArmNumber} to arm {group.ExitArmNumber}, type {group.Type}");
            }
            foreach (var phase in ((SiteGraphicsPhaseRecord)response.Data[SiteGraphicsRecordType.Phase]).Phases)
            {
                Console.WriteLine($"  phase {phase.PhaseName} ({ScatsUtils.GetPhaseExternalId(response.SiteId, phase.PhaseType)}): signal groups {string.Join(", ", phase.SignalGroupsAccociated)}");
            }
            foreach (var detector in ((SiteGraphicsDetectorRecord)response.Data[SiteGraphicsRecordType.Detector]).Detectors)
            {
                Console.WriteLine($"  detector {detector.DetectorNumber} ({ScatsUtils.GetDetectorExternalId(response.SiteId, detector.DetectorNumber)}): arm {detector.ArmNumber}, lane {detector.LaneNumber}, {detector.DetectorPosition} m from the stop line");
            }
        }

        private static void Print(string title, byte[] bytes)
        {
            // BitConverter.ToString gives dash-separated hex pairs such as "0C-00"; replacing the
            // dashes prints them space-separated.
            Console.WriteLine($"{title}: {BitConverter.ToString(bytes).Replace("-", " ")}");
        }
    }
}
