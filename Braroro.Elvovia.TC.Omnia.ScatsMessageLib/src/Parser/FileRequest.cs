/*
 * Turns a file transfer request into its body: five single-byte fields, the chunk length, the file
 * length and the error code, then the ASCII file name. Building an Open request also resets the
 * shared FileResponse instance to this file name, which reply parsing then writes to.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.IO;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class FileRequest : ScatsRequest
    {
        public override MessageType MessageType { get { return MessageType.File; } }

        public byte SequenceNumber { get; set; }
        public FileRequestType requestType { get; set; } = FileRequestType.Open;
        public FileType FileType { get; set; }
        public byte FileHandle { get; set; }
        public byte Segment { get; set; }
        public UInt16 chunkLength { get; set; }
        public UInt32 fileLength { get; set; }
        public UInt32 ErrorCode { get; set; }
        public string FileName { get; set; } = "";

        protected override byte[] GetMessageBody()
        {
            // Fifteen fixed bytes, made of five single bytes, one two-byte value and two four-byte
            // values, then one byte per name character; a five-character name gives 20 bytes.
            byte[] body = new byte[15 + FileName.Length];
            int offset = 0;

            body[offset++] = SequenceNumber;
            body[offset++] = (byte)requestType;
            body[offset++] = (byte)FileType;
            body[offset++] = FileHandle;
            body[offset++] = Segment;
            offset += ScatsUtils.SetBytes(body, offset, chunkLength);
            offset += ScatsUtils.SetBytes(body, offset, fileLength);
            offset += ScatsUtils.SetBytes(body, offset, ErrorCode);
            if (FileName.Length > 0)
            {
                Array.Copy(Encoding.ASCII.GetBytes(FileName), 0, body, offset, FileName.Length);
            }

            // This reset runs each time the body is built for an Open request.
            if (requestType == FileRequestType.Open)
                FileResponse.Instance.Reset(FileName);

            return body;
        }

        protected override string ValidationError()
        {
            return null;
        }
    }
}
