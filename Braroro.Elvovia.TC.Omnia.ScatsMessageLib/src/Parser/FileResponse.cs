/*
 * Drives a segmented file download and writes the received bytes to a file under LogPath. One
 * shared instance keeps the transfer state across replies. An Open request resets it, and the Open
 * reply records the expected length, creates the file and prepares the first Read. Each Read reply
 * is checked against the expected handle, sequence and segment before its chunk is appended. Parse
 * leaves the next request to send in Reply, or null when nothing should be sent, and a nonzero
 * error code ends the transfer.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.IO;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class FileResponse : ScatsResponse
    {
        private static FileResponse _instance = null;
        private static readonly object _singletonLock = new object();
        /// <summary>
        /// Folder the received files are written to, ending in a path separator.
        /// </summary>
        public static string LogPath = "Log\\";
        public byte SequenceNumber;
        /// <summary>
        /// The request to send after the last parsed reply; null when the caller should wait or the
        /// transfer has ended.
        /// </summary>
        public FileRequest Reply;
        public string FileName;
        public bool IsReading = true;
        /// <summary>
        /// Expected total size taken from the Open reply, compared with the size of the written
        /// file at the end.
        /// </summary>
        private uint lastFileLength;
        private FileStream ReceivedFile = null;
        private byte lastSequenceNo;
        private byte lastSegment;
        private byte lastFileHandle;

        override public MessageType MessageType { get { return MessageType.File; } }
        public FileRequestType requestType { get; set; }
        public FileType FileType { get; set; }
        public byte FileHandle { get; set; }
        public byte Segment { get; set; }
        public UInt16 chunkLength { get; set; }
        public UInt32 Offset { get; set; }
        public UInt32 ErrorCode { get; set; }

        /// <summary>
        /// Created lazily under a lock with a second null check, so concurrent first calls get one
        /// instance.
        /// </summary>
        public static FileResponse Instance
        {
            get
            {
                if (_instance == null)
                {

                    lock (_singletonLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new FileResponse();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Always closes any open output stream. A null name, as passed by the error path, stops
        /// there. A real name logs a warning when a previous download was still running, then
        /// starts tracking the new file.
        /// </summary>
        public void Reset(string filename)
        {
            if (ReceivedFile != null)
            {
                ReceivedFile.Close();
                ReceivedFile = null;
            }
            if (filename != null)
            {
                if (IsReading && !string.IsNullOrEmpty(FileName))
                {
                    Logger.Warn($"File {FileName} not completed, start to download new file {filename}");
                }

                FileName = filename;

                IsReading = true;
            }
        }

        protected override void Parse(byte[] response)
        {
            int offset = 3;

            SequenceNumber = response[offset++];
            requestType = (FileRequestType)response[offset++];
            FileType = (FileType)response[offset++];
            FileHandle = response[offset++];
            Segment = response[offset++];
            chunkLength = ScatsUtils.WordBytesToUshort(response, offset, out offset);
            Offset = ScatsUtils.DoubleWordBytesToUint(response, offset, out offset);//actual total file length on Open, or offset of read Read
            ErrorCode = ScatsUtils.DoubleWordBytesToUint(response, offset, out offset);
            // A nonzero error code stops the download, closes the file and leaves no reply.
            if (ErrorCode != 0)
            {
                IsReading = false;
                Reset(null);
                Reply = null;
                return;
            }
            if (requestType == FileRequestType.Open)
            {

                lastFileLength = Offset;
                // The first Read uses sequence 0 and asks for chunks of 0xffff bytes.
                Reply = new FileRequest { SequenceNumber = 0, requestType = FileRequestType.Read, FileType = FileType, FileHandle = FileHandle, chunkLength = 0xffff, fileLength = 0 };
                lastFileHandle = FileHandle;
                lastSequenceNo = Reply.SequenceNumber;
                lastSegment = 0;
                // File.Create overwrites any existing file of that name.
                ReceivedFile = File.Create(LogPath + FileName);
                Logger.Info($"Start download {FileName}, {Offset} bytes.");
            }
            else if (requestType == FileRequestType.Read)
            {
                if (lastFileHandle != FileHandle)
                    throw new Exception("File handle changed while downloading");
                if (lastSequenceNo != SequenceNumber)
                    throw new Exception("Wrong sequence number while downloading file");
                // The post-increment compares before counting up, so segments must arrive as 0, 1,
                // 2 within a sequence; only the low seven bits of Segment are the number.
                if (lastSegment++ != (Segment & 127))
                    throw new Exception("Wrong segment number while downloading file");
                if (ReceivedFile == null)
                    throw new Exception("Error saving downloaded file");
                // Makes sure the claimed chunk lies inside the received array before it is
                // written.
                if (offset > response.Length || chunkLength > response.Length - offset)
                    throw new Exception("Segment length exceeds received data while downloading file");

                ReceivedFile.Write(response, offset, chunkLength);
                Logger.Trace($"Download file sequence {SequenceNumber}, segment {Segment}, size {chunkLength}.");
                // Bit 7 of Segment marks the last segment of the current sequence, and a nonzero
                // chunk there means more data follows in the next sequence.
                if (Segment >> 7 == 1)
                {
                    if (chunkLength > 0)
                    {
                        //Already have more segments to send
                        Reply = new FileRequest
                        {
                            SequenceNumber = (byte)(SequenceNumber + 1),
                            requestType = FileRequestType.Read,
                            FileType = FileType,
                            FileHandle = FileHandle,
                            chunkLength = 0xffff,
                            fileLength = 0xffffffff
                        };
                        // Tracks the sequence just requested, where the byte cast above turns 255
                        // plus one into 0; segment counting starts again at 0.
                        lastSequenceNo = Reply.SequenceNumber;
                        lastSegment = 0;
                    }
                    else
                    {
                        // A last segment with an empty chunk ends the download. The file is closed
                        // and its size on disk must equal the length from the Open reply, or an
                        // exception is thrown.
                        if (ReceivedFile != null)
                        {
                            ReceivedFile.Flush();
                            ReceivedFile.Close();
                            ReceivedFile = null;
                            IsReading = false;
                            long length = new System.IO.FileInfo(LogPath + FileName).Length;
                            Logger.Info($"Download completed file {FileName}, {length} bytes.");
                            if (length != lastFileLength)
                            {
                                throw new Exception(FileName + " Download " + length + " bytes, expected " + lastFileLength);
                            }
                        }
                        if (requestType == FileRequestType.Read)
                        {
                            Reply = new FileRequest { requestType = FileRequestType.Close, FileType = FileType, FileHandle = FileHandle };
                        }

                    }
                }
                else
                {
                    // Without the last-segment bit, more segments of this sequence are expected,
                    // so nothing is sent.
                    Reply = null;
                }
            }
            else
            {
                // The answer to the close ends the transfer: nothing is asked again.
                Reply = null;
            }
        }

        /// <summary>
        /// Any exception while checking the message counts as an invalid reply.
        /// </summary>
        protected override bool IsValidMessageResponse(byte[] response)
        {
            try
            {
                return ScatsUtils.IsValidMessage(response, MessageType.File);
            }
            catch
            {
                return false;
            }
        }
    }
}
