/*
 * Parses the signal-group section of a site graphics reply into one SignalGroupDetails per entry.
 * Each entry is a number byte, reduced by RecordNumberOffset, followed by a sixel-encoded word
 * whose bit fields give entry arm, exit arm, direction type and box display. SixelDecodeWord moves
 * the index past however many bytes it used. Scanning stops at the first entry byte that equals a
 * defined record type, and that index is returned.
 */
using System.Collections.Generic;

using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsSignalGroupRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.SignalGroup;

        public override ushort MinRecordBodyLength => 6;


        public List<SignalGroupDetails> SignalGroups { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;

            SignalGroups = new List<SignalGroupDetails>();

            while (i < response.Length)
            {
                if (System.Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }

                SignalGroupDetails current = new SignalGroupDetails();
                current.SignalGroupNumber = ScatsUtils.ByteToUshort(response, i, out i) - RecordNumberOffset;

                int word = ScatsUtils.SixelDecodeWord(response, ref i);

                // Fields are taken by start bit and width: bits 0-3, 4-7, 8-10 and bit 11. A word
                // of 0x0321 gives entry arm 1, exit arm 2, type 3 and box 0.
                current.EntryArmNumber = ScatsUtils.BitsToInt(word, 0, 4);
                current.ExitArmNumber = ScatsUtils.BitsToInt(word, 4, 4);
                current.Type = (SignalGroupDirectionType)ScatsUtils.BitsToInt(word, 8, 3);
                current.DisplayInBox = (SignalGroupBox)ScatsUtils.BitsToInt(word, 11, 1);

                Logger.Debug("Site graphics signal " + current.SignalGroupNumber + " arm " + current.EntryArmNumber + " type " + current.Type);
                this.SignalGroups.Add(current);
            }

            iResToIncrement = i;
        }
    }
}
