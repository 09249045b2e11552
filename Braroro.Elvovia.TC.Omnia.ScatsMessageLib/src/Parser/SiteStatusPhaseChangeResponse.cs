/*
 * Recognises and decodes site status phase change responses. IsSiteStatusPhaseChange tests a raw
 * buffer before a caller picks this parser. Parse then walks fixed four-byte entries from offset 5
 * up to the length that ScatsUtils reports, and for each site records the phase byte's fields and
 * a lamp status. ToMeasurement is separate from parsing: it only builds a one-item collection for
 * an asset.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    using System;
    using System.Collections.Generic;
    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

    public class SiteStatusPhaseChangeResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.SiteStatus;

        public List<SiteStatusPhaseChange> SiteStatusPhaseChangeList { get; set; }

        /// <summary>
        /// The measurement is stamped with Clock.Now and has an empty Samples list. Nothing from a
        /// parsed response goes into it.
        /// </summary>
        public static Libs.DataModels.MeasurementCollection ToMeasurement(string assetUid)
        {
            return new Libs.DataModels.MeasurementCollection(
                new[] {
                    new Libs.DataModels.Measurement() {
                        Type = Libs.DataModels.MeasurementType.TrafficControllerImpactStatus,
                        DataType = Libs.DataModels.MeasurementDataType.Float,
                        MeasurementTime = Clock.Now,
                        AssociatedAsset = assetUid,
                        Samples = new List<Libs.DataModels.Sample>()
                    }
                }
            );

        }

        /// <summary>
        /// The word at offset 3 must equal 0xFFFE for a valid SiteStatus message to count as a
        /// phase change. Any exception from the checks, such as one caused by a buffer too short to
        /// read, is caught and gives false.
        /// </summary>
        public static bool IsSiteStatusPhaseChange(byte[] response)
        {
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType.SiteStatus) &&
                       ScatsUtils.WordBytesToUshort(response, 3) == 0xFFFE;
            }
            catch
            {
                return false;
            }
        }

        protected override void Parse(byte[] response)
        {
            // Header Hex Message Length Data Length Checksum Total Length
            int messageLength = ScatsUtils.GetMessageDataLength(response);

            SiteStatusPhaseChangeList = new List<SiteStatusPhaseChange>();

            // skip format code and message type field
            int offset = 5;
            // Offset is an absolute index into the buffer compared against the reported data
            // length. Each pass moves forward by 4 bytes: the two out-offsets advance it by 2 and
            // 1, and the lamp byte adds 1. For example, if the reported length is 13, the loop
            // reads entries starting at 5 and 9 and then stops.
            while (offset < messageLength)
            {
                // each entry holds site id (2 bytes), phase data (1 byte) and lamp status (1 byte)
                if (offset + 4 > response.Length)
                {
                    // The check runs before anything is read, so an entry cut short by the end of
                    // the buffer throws instead of producing a partial result.
                    throw new ArgumentException("Site status phase change entry exceeds the message size", nameof(response));
                }

                SiteStatusPhaseChange detail = new SiteStatusPhaseChange
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset)
                };

                ushort phaseData = ScatsUtils.ByteToUshort(response, offset, out offset);
                // The bit helper calls split the single phase byte at positions 0, 3, 6 and 7 into
                // current phase, interval, change-occurred and stretch.
                detail.PhaseData = new PhaseData
                {
                    CurrentPhase = (Phase)ScatsUtils.BitsToUshort(phaseData, 0, 3),
                    PhaseInterval = (PhaseInterval)ScatsUtils.BitsToUshort(phaseData, 3, 3),
                    PhaseChangeOccurrence = ScatsUtils.BitToBool(phaseData, 6),
                    StretchPhase = ScatsUtils.BitToBool(phaseData, 7)
                };

                detail.LampStatus = (LampStatus) response[offset++];

                SiteStatusPhaseChangeList.Add(detail);

                Logger.Debug(
                    $"Site {detail.SiteId} Phase change {detail.PhaseData.CurrentPhase} {detail.PhaseData.PhaseChangeOccurrence}");
            }
        }
    }
}
