/*
 * Decodes a subsystem status response when it is constructed, storing the results in public
 * fields. The byte at offset 3 selects the layout. An Ack carries a flags byte and four
 * length-prefixed, least-significant-first region bitmasks (supported, offline, unsupported,
 * unknown). A Data message carries one subsystem's saturation, cycle length, plan, link and
 * marriage/divorce values, each with its trim and lock bits. Any other subtype only logs a
 * warning, and the fields keep their defaults.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class SubsystemStatusResponse : ScatsResponse
    {
        public enum SubType
        {
            Ack = 1,
            Data
        }

        public SubType subtype;

        public ulong supportedRegionsBitmask = 0;
        public ulong offlineRegionsBitmask = 0;
        public ulong unsupportedRegionsBitmask = 0;
        public ulong unknownRegionsBitmask = 0;

        public byte RegionNumber = 0;
        public byte SubsystemNumber = 0;
        public int ActiveSubsystemPlan = 0;
        public bool ActiveSubsystemPlanTrimFlag = false;
        public bool ActiveSubsystemPlanLockFlag = false;
        public byte DegreeOfSaturation = 0;

        public ushort ActiveCycleLength = 0;
        public ushort RequiredCycleLength = 0;
        public bool ActiveCycleLengthTrimFlag = false;
        public bool ActiveCycleLengthLockFlag = false;

        public int ActiveLinkPlan = 0;
        public bool ActiveLinkPlanTrimFlag = false;
        public bool ActiveLinkPlanLockFlag = false;

        public int MarriageDivorce = 0;
        public bool MarriageDivorceLock = false;
        public bool MarriageDivorceTrim = false;

        public string Link;

        public override MessageType MessageType => MessageType.SubsystemStatus;

        /// <summary>
        /// Added to the 3-bit link arm when decoding; it comes from the constructor.
        /// </summary>
        private byte _addThisOffsetToLinkPlan = 0;

        private byte flags = 0;

        public bool LockTrimDataIncluded => (flags & 0x01) > 0;

        public bool TimeStampIncluded => (flags & 0x02) > 0;

        public bool SiteDataIncluded => (flags & 0x04) > 0;

        /// <summary>
        /// Parsing happens here, so the offset must be stored before Parse runs.
        /// </summary>
        public SubsystemStatusResponse(byte[] response, byte addThisOffsetToLinkPlan)
        {
            this._addThisOffsetToLinkPlan = addThisOffsetToLinkPlan;
            this.Parse(response);
        }

        protected override void Parse(byte[] msg)
        {
            int index = 3;
            subtype = (SubType)msg[index++];

            switch (subtype)
            {
                case SubType.Ack:

                    flags = msg[index++];

                    // supported regions
                    int bitmaskLen = msg[index++];
                    // Each byte is shifted into place by its position: for example, length 2 with
                    // bytes 0x05, 0x01 gives 0x105.
                    for (int byteNo = 0; byteNo < bitmaskLen; byteNo++)
                    {
                        supportedRegionsBitmask |= (ulong)msg[index++] << (byteNo * 8);
                    }

                    // offline regions
                    bitmaskLen = msg[index++];
                    for (int byteNo = 0; byteNo < bitmaskLen; byteNo++)
                    {
                        offlineRegionsBitmask |= (ulong)msg[index++] << (byteNo * 8);
                    }

                    // unsupported regions
                    bitmaskLen = msg[index++];
                    for (int byteNo = 0; byteNo < bitmaskLen; byteNo++)
                    {
                        unsupportedRegionsBitmask |= (ulong)msg[index++] << (byteNo * 8);
                    }

                    // unknown regions
                    bitmaskLen = msg[index++];
                    for (int byteNo = 0; byteNo < bitmaskLen; byteNo++)
                    {
                        unknownRegionsBitmask |= (ulong)msg[index++] << (byteNo * 8);
                    }

                    string logMsg = "acknowledge regions (bitmasks): supported " + supportedRegionsBitmask.ToString("X");
                    if (offlineRegionsBitmask != 0)
                        logMsg += ", offline " + offlineRegionsBitmask.ToString("X");
                    if (unsupportedRegionsBitmask != 0)
                        logMsg += ", unsupported " + unsupportedRegionsBitmask.ToString("X");
                    if (unknownRegionsBitmask != 0)
                        logMsg += ", unknown " + unknownRegionsBitmask.ToString("X");

                    Logger.Info(logMsg);
                    break;

                case SubType.Data:

                    // The request type byte is read only to move the index past it.
                    byte reqType = msg[index++];
                    flags = msg[index++];

                    if (TimeStampIncluded) 
                    {
                        // The 4-byte timestamp is skipped; its value is not kept.
                        ScatsUtils.DoubleWordBytesToUint(msg, index, out index);
                    }

                    RegionNumber = msg[index++];
                    SubsystemNumber = msg[index++];
                    index++;                                // Time of last change (minutes)
                    index++;                                // Time of last change (hour)
                    DegreeOfSaturation = msg[index++];
                    // Skips two bytes that are not decoded.
                    index += 2;

                    // cycle length stuff
                    var word = ScatsUtils.WordBytesToInt(msg, index, out index);         //1st bit = trim, 2nd bit = lock
                    ActiveCycleLengthTrimFlag = ((word & 0x4000) != 0);
                    ActiveCycleLengthLockFlag = ((word & 0x8000) != 0);

                    ActiveCycleLength = ScatsUtils.WordBytesToUshort(msg, index, out index);
                    RequiredCycleLength = ScatsUtils.WordBytesToUshort(msg, index, out index);

                    var cycleInfo = msg[index++];
                    // The low 4 bits hold the plan number, bit 6 the trim flag and bit 7 the lock
                    // flag.
                    ActiveSubsystemPlan = cycleInfo & 0xf;

                    ActiveSubsystemPlanTrimFlag = (cycleInfo & 0x40) != 0;
                    ActiveSubsystemPlanLockFlag = (cycleInfo & 0x80) != 0;

                    index++;  /// spare for max cycle trim for SCATS 4

                    // link plan stuff
                    var temp = msg[index++];
                    // Only the low 3 bits hold the link plan, unlike the 4-bit subsystem plan
                    // above.
                    ActiveLinkPlan = temp & 0x07;

                    ActiveLinkPlanTrimFlag = (temp & 0x40) != 0;
                    ActiveLinkPlanLockFlag = (temp & 0x80) != 0;


                    index += 2; /// 2 spare bytes here

                    short linkNumber = ScatsUtils.WordToShort(msg, index, out index);
                    // The arm is the low 3 bits plus the offset. Bit 7 of the same byte marks a
                    // starting offset, which is why the index advances only on the second read.
                    int linkArm = (msg[index] & 0x07) + this._addThisOffsetToLinkPlan;
                    bool isLinkArmStartOffset = (msg[index++] & 0x80) != 0;

                    int linkPlan = ScatsUtils.WordBytesToInt(msg, index, out index);
                    if (linkPlan == 0)
                    {
                        Link = "None";
                    }
                    else
                    {
                        // Subtracting the offset again and adding 64 maps arm 1 to 'A', so the
                        // offset does not change the letter. For example, link 12, arm byte 0x82
                        // and plan 3 give "12 B 3 (STARTING OFFSET)".
                        Link = string.Format("{0} {1} {2} ({3})", linkNumber, (char)(linkArm - this._addThisOffsetToLinkPlan + 64), linkPlan, (!isLinkArmStartOffset ? "FINISHING OFFSET" : "STARTING OFFSET"));
                    }

                    // married divorce stuff
                    var mdFlag = msg[index++];
                    // Low 2 bits give the state, bit 3 the lock and bit 4 the trim.
                    MarriageDivorce = mdFlag & 0x03;
                    MarriageDivorceLock = (mdFlag & 0x08) != 0;
                    MarriageDivorceTrim = (mdFlag & 0x10) != 0;
                    break;

                default: // unknown message type
                    Logger.Warn($"Unexpected message subtype {((int)subtype)}");
                    break;
            }
        }
    }
}
