/*
 * Reassembles a byte stream into whole messages: each Packetize call appends the new bytes to the
 * leftover tail from earlier calls, cuts out every complete message and keeps the unfinished tail
 * for the next call. One lock guards the tail, so GetRemainderCopy never sees it while Packetize
 * is rebuilding it.
 */
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class ScatsMessagePacketizer : IScatsMessagePacketizer
    {
        /// <summary>
        /// The remainder array.
        /// </summary>
        private byte[] remainder = new byte[0];

        /// <summary>
        /// The lock object.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Gets the remainder.
        /// </summary>
        /// <returns></returns>
        public byte[] GetRemainderCopy()
        {
            lock(lockObj)
            {
                return remainder.ToArray();
            }
        }

        /// <summary>
        /// Packetizes the specified message.
        /// </summary>
        /// <param name="dataArray"></param>
        /// <returns>The messages.</returns>
        public List<byte[]> Packetize(byte[] dataArray)
        {
            lock(lockObj)
            {
                var messages = new List<byte[]>();
                // Null or empty input returns no messages and leaves the stored tail untouched.
                if(dataArray == null || dataArray.Length == 0)
                {
                    return messages;
                }

                byte[] oldRemainder = remainder;
                remainder = new byte[oldRemainder.Length + dataArray.Length];
				int myIndex = 0;
                foreach(byte b in oldRemainder)
                {
                    remainder[myIndex] = b;
					myIndex++;
                }
                foreach(byte b in dataArray)
                {
                    remainder[myIndex] = b;
					myIndex++;
                }

                int i = 0;
                // A length is read only while at least three bytes remain from i, and a frame's
                // full size is its data length plus 2. For example, with 10 bytes and a length of
                // 5, bytes 0-6 form one message and i becomes 7; if the next length is 4, then 7 +
                // 6 exceeds 10, so the loop stops.
                while(i < remainder.Length - 2)
                {
                    ushort dataLength = ScatsUtils.GetMessageDataLength(remainder, i);
                    int myMessageLength = dataLength + 2;
                    if(remainder.Length < i + myMessageLength)
                    {
                        break;
                    }
                    
                    // A zero-length frame is dropped but still advances i by 2, so the loop keeps
                    // moving.
                    if(dataLength > 0)
                    {
                        messages.Add(remainder.Skip(i).Take(myMessageLength).ToArray());
                    }
                    else
                    {
                        Logger.Error("Skipping message with zero length");
                    }

                    i += myMessageLength;
                }

                // Whatever starts at i becomes the new tail for the next call, whether it is a
                // partial frame or fewer than three bytes.
                remainder = remainder.Skip(i).ToArray();

                return messages;
            }
        }
    }
}
