using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace ScatsAdapter.Tests
{
    /// <summary>
    /// A minimal SCATS for the adapter's queries: answers each RegionDetails and DatabaseQuery request
    /// from the data tests set, and with an empty answer otherwise, so that no query holds the
    /// adapter's single query slot (SendQuery waits up to 300 s for the answer of the one before);
    /// answers each File request too, so that no cycle plan alignment waits for a file (up to 120 s).
    /// </summary>
    public class ScatsResponder
    {
        /// <summary>The answer while tests set no region: region 64, which no test uses, without sites.</summary>
        private static readonly IDictionary<byte, (string Name, (ushort Site, byte Subsystem)[] Sites)> NoRegions =
            new Dictionary<byte, (string, (ushort, byte)[])> { [64] = ("", new (ushort, byte)[0]) };

        private readonly ServiceFixture _fixture;

        public ScatsResponder(ServiceFixture fixture)
        {
            _fixture = fixture;
            fixture.Broker.Subscribe(fixture.Config.MessageBrokerTopicSendScatsRequests, m => Answer(((ScatsMessageContainer)m).Data));
        }

        /// <summary>The regions by number: name and sites (site, subsystem).</summary>
        public ConcurrentDictionary<byte, (string Name, (ushort Site, byte Subsystem)[] Sites)> Regions { get; } =
            new ConcurrentDictionary<byte, (string, (ushort, byte)[])>();

        /// <summary>
        /// The answer to a query by the name of a table found in its SQL text: the column headings
        /// first, then the rows.
        /// </summary>
        public ConcurrentDictionary<string, string[][]> Tables { get; } = new ConcurrentDictionary<string, string[][]>();

        /// <summary>The content of the files SCATS sends, by name; the open of any other file fails (error 2, not found).</summary>
        public ConcurrentDictionary<string, string> Files { get; } = new ConcurrentDictionary<string, string>();

        private byte[] _file;

        private void Answer(byte[] request)
        {
            switch (ScatsUtils.GetMessageType(request))
            {
                case MessageType.RegionDetails:
                    foreach (var region in Regions.IsEmpty ? NoRegions : Regions)
                    {
                        // Region, SCATS version, name, licence options, IP address and GUI port, the
                        // sites, then the CRC word that the parser leaves out.
                        var body = new List<byte> { region.Key, 6, 8 };
                        body.AddRange(ScatsUtils.StringToBytes(region.Value.Name, 6));
                        body.AddRange(new byte[8]);
                        foreach (var (site, subsystem) in region.Value.Sites)
                        {
                            body.AddRange(ScatsUtils.UshortToWordBytes(site));
                            body.Add(subsystem);
                            body.Add(1);
                        }
                        body.AddRange(new byte[2]);
                        _fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.RegionDetails, body.ToArray()));
                    }
                    break;
                case MessageType.DatabaseQuery:
                    // The request is sequence, session, a zero byte, then the SQL text.
                    string sql = Encoding.ASCII.GetString(request, 6, request.Length - 6);
                    var table = Tables.FirstOrDefault(t => sql.IndexOf(t.Key, StringComparison.OrdinalIgnoreCase) >= 0).Value;
                    if (table == null || table.Length < 2)
                    {
                        PublishQueryAnswer(request, QueryResponseType.Success, true, "");
                        break;
                    }
                    PublishQueryAnswer(request, QueryResponseType.ColumnHeadings, false, table[0]);
                    for (int i = 1; i < table.Length; i++)
                    {
                        PublishQueryAnswer(request, QueryResponseType.Success, i == table.Length - 1, table[i]);
                    }
                    break;
                case MessageType.File:
                    AnswerFile(request);
                    break;
            }
        }

        /// <summary>
        /// The open answers the file's length, the first read (sequence 0) all of it as the last segment of
        /// that sequence, the next read nothing more (the end), the close is acknowledged. Request and
        /// answer: sequence, type, file type, handle, segment, chunk length, file length or offset, error,
        /// then the name or the data.
        /// </summary>
        private void AnswerFile(byte[] request)
        {
            var type = (FileRequestType)request[4];
            byte[] data = new byte[0];
            uint length = 0, error = 0;
            if (type == FileRequestType.Open)
            {
                _file = Files.TryGetValue(Encoding.ASCII.GetString(request, 18, request.Length - 18), out var content) ? Encoding.ASCII.GetBytes(content) : null;
                length = (uint)(_file?.Length ?? 0);
                error = _file == null ? 2u : 0;
            }
            else if (type == FileRequestType.Read && request[3] == 0)
            {
                data = _file;
            }
            var body = new List<byte> { request[3], request[4], request[5], request[6], (byte)(type == FileRequestType.Read ? 0x80 : 0) };
            body.AddRange(ScatsUtils.UshortToWordBytes((ushort)data.Length));
            body.AddRange(ScatsUtils.UintToDoubleWordBytes(length));
            body.AddRange(ScatsUtils.UintToDoubleWordBytes(error));
            body.AddRange(data);
            _fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.File, body.ToArray()));
        }

        /// <summary>One answer frame: sequence and session of the request, the info byte (type, bit 6 last record), the fields.</summary>
        private void PublishQueryAnswer(byte[] request, QueryResponseType type, bool last, params string[] fields)
        {
            var body = new List<byte> { request[3], request[4], (byte)((int)type | (last ? 0x40 : 0)) };
            body.AddRange(ScatsUtils.StringToBytes(string.Join("\v", fields)));
            _fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.DatabaseQuery, body.ToArray()));
        }
    }
}
