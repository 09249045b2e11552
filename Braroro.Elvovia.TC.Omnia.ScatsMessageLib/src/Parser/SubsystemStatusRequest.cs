/*
 * Builds a subsystem status request: a flags byte followed by a variable-length little-endian
 * region bitmask prefixed by its byte count. The three flag properties read and write single bits
 * of the shared flags byte. SetRegions only adds bits to the mask.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SubsystemStatusRequest : ScatsRequest
    {
        /// <summary>
        /// Bit 0 is lock/trim, bit 1 is timestamp and bit 2 is site data. Each setter changes only
        /// its own bit.
        /// </summary>
        private byte flags;

        public override MessageType MessageType => MessageType.SubsystemStatus;

        public bool LockTrimFlag
        {
            get => (flags & 0x01) > 0;
            set
            {
                byte v = 0x01;
                if (value) { flags |= v; } else { flags &= (byte)~v; }
            }
        }

        public bool TimeStampFlag
        {
            get => (flags & 0x02) > 0;
            set
            {
                byte v = 0x02;
                if (value) { flags |= v; } else { flags &= (byte)~v; }
            }
        }

        public bool SiteFlag
        {
            get => (flags & 0x04) > 0;
            set
            {
                byte v = 0x04;
                if (value) { flags |= v; } else { flags &= (byte)~v; }
            }
        }

        /// <summary>
        /// Starts with bit 0 set, so region 1 stays in the mask even after SetRegions adds others.
        /// </summary>
        public ulong regionBitmask = 1;

        /// <summary>
        /// Set the region bitmask from a series of integers.
        /// </summary>
        /// <param name="regions"></param>
        public void SetRegions(int[] regions)
        {
            if (regions == null)
            {
                return;
            }
            foreach (var region in regions)
            {
                // Regions start from 1, so bit 0 will correspond to region 1
                regionBitmask |= 1ul << (region - 1);
            }
        }

        /// <summary>
        /// The loop finds the highest nonzero byte of the mask, and the increment turns that index
        /// into a count. For a mask of 0x105, index 1 is the first that is nonzero, so the count is
        /// 2 and the body is flags, 2, 0x05, 0x01. A zero mask drives the index to -1, giving a
        /// count of 0 and a two-byte body.
        /// </summary>
        protected override byte[] GetMessageBody()
        {
            int iNumBytes = 7; /// 64bit fixed size

            // If required, reduce the number of bytes following the array size field.
            for (; iNumBytes >= 0; iNumBytes--)
            {
                if ((regionBitmask >> (iNumBytes * 8)) != 0)
                {
                    break;
                }
            }
            iNumBytes++;

            var request = new byte[2 + iNumBytes];

            request[0] = flags;
            request[1] = (byte)iNumBytes;
            for (var idx = 0; idx < iNumBytes; idx++)
            {
                // Bytes are written least significant first.
                request[2 + idx] = (byte)(regionBitmask >> (8 * idx));
            }

            return request;
        }

        /// <summary>
        /// Returns null, so the request is never rejected.
        /// </summary>
        protected override string ValidationError()
        {
            return null;
        }
    }
}
