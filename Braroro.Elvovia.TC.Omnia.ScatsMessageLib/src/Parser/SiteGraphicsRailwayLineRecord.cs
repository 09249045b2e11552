/*
 * Parses the railway-line section of a site graphics reply into a list of railway lines, each
 * holding the polylines that draw it. Bytes are scanned from the record body onward until one
 * equals a defined record type, which marks where the next record starts. The index reached there
 * is handed back so the caller resumes at that byte. Within the section, a 0x40 marker numbers the
 * current line and carries the controller position, 0x41 to 0x47 markers close the current line
 * and open the next, and any other byte begins a run of three-byte points.
 */
using System.Collections.Generic;

using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SiteGraphicsRailwayLineRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.RailwayLine;

        public override ushort MinRecordBodyLength => 7;



        /// <summary>
        /// Read from the three bytes after a 0x40 marker; if several 0x40 markers appear, the last
        /// one read is kept.
        /// </summary>
        public int ControllerPosition { get; set; }

        public List<RailwayLineRecord> RailwayLineList { get; set; }

        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            int i = iRecordBody;

            RailwayLineList = new List<RailwayLineRecord>();

            // The line being filled joins the list only when a later 0x41 to 0x47 marker or the
            // end of the section closes it, so a body that starts with 0x41 leaves an empty,
            // unnumbered first entry.
            RailwayLineRecord current = new RailwayLineRecord();

            while (i < response.Length)
            {
                if (System.Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[i]))
                {
                    break;
                }
                else if (response[i] == 0x40)
                {
                    current.RailwayLineNumber = ScatsUtils.ByteToUshort(response, i, out i) - RecordNumberOffset;

                    ControllerPosition = (int)(ScatsUtils.BytesToLong(response, i, 3, out i));

                    // The five bytes after the controller position are stepped over without being
                    // read.
                    i += 5;
                }
                else if (response[i] >= 0x41 && response[i] <= 0x47)
                {
                    RailwayLineList.Add(current);
                    current = new RailwayLineRecord() { RailwayLineNumber = ScatsUtils.ByteToUshort(response, i, out i) - RecordNumberOffset };
                }
                else
                {
                    Polyline poly = new Polyline();

                    // Points are read three bytes at a time until a 0x25 delimiter ends the
                    // polyline. If no delimiter comes before the data runs out, the polyline is
                    // never added, and fewer than three bytes left are skipped.
                    if (i + 2 >= response.Length)
                    {
                        i = response.Length;
                    }
                    while (i + 2 < response.Length)
                    {
                        poly.Points.Add((int)(ScatsUtils.BytesToLong(response, i, 3, out i)));

                        if (i < response.Length && response[i] == 0x25)
                        {
                            current.RailwayLines.Add(poly);
                            ++i;
                            break;
                        }
                    }
                }
            }

            // The last open line is always added, so the list holds at least one entry even for a
            // section with no markers.
            RailwayLineList.Add(current);

            iResToIncrement = i;
        }

    }
}
