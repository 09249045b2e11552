/*
 * Builds a Dwell request for one site. SetParameters fills the properties from type-tagged values.
 * GetMessageBody then writes the sequence number, user id, site id, preferred phase, alternate
 * phase bits and duration. Building the body also changes the object: with no preferred phase it
 * zeroes the alternate phases, duration and permanent flag, and a permanent dwell overwrites
 * DwellDuration with 0xFFFF.
 */
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    public class DwellRequest : ScatsRequest
    {        
        private const ushort MaxDwellDuration = 900;
        private const ushort PermanentDwellDurationValue = 0xFFFF;
        public override MessageType MessageType => MessageType.Dwell;
        public ushort SequenceNumber { get; set; }
        public ushort UserId { get; set; }
        public ushort SiteId { get; set; }
        public Phase? PreferredDwellPhase { get; set; }
        public byte AlternateDwellPhases { get; set; }
        public int DwellDuration { get; set; }
        public bool PermanentDwellDuration { get; set; }
        public bool NotSkipDemandPhasesWhenMovingToDwellPhase { get; set; }

        /// <summary>
        /// Each value's object is cast to the type its tag expects, so a mismatched value throws
        /// InvalidCastException; later entries with the same tag overwrite earlier ones, except
        /// alternate phases, which accumulate.
        /// </summary>
        public void SetParameters(Tuple<DwellType, object>[] values)
        {
            bool activeValue = true;
            foreach (var value in values)
            {
                switch (value.Item1)
                {
                    case DwellType.PREFERRED_DWELL_PHASE:
                        // The name is upper-cased before parsing, so lower-case names are
                        // accepted; an unknown name makes Enum.Parse throw.
                        this.PreferredDwellPhase = (Phase)Enum.Parse(typeof(Phase), ((string)value.Item2).ToUpper());
                        break;
                    case DwellType.ALTERNATE_DWELL_PHASE:
                        var chars = Encoding.ASCII.GetBytes((string)value.Item2);
                        const byte charA = (byte)'A';
                        const byte charH = charA + 8;
                        foreach (var ch in chars)
                        {
                            // Only upper-case A to H count, each setting bit ch - 'A', so "ACx"
                            // sets bits 0 and 2 (0b00000101) and ignores x.
                            if (charA <= ch && ch < charH)
                            {
                                this.AlternateDwellPhases |= (byte)(1 << ch - charA);//Convert number into bitwise                                
                            }
                        }
                        break;
                    case DwellType.NO_SKIP:
                        if ((bool)value.Item2)
                        {
                            // Sets bit 7, the same bit an 'H' in the alternate phases sets.
                            this.AlternateDwellPhases |= 0b10000000;
                        }
                        break;
                    case DwellType.DWELL_DURATION:
                        this.DwellDuration = (int)value.Item2;
                        break;
                    case DwellType.PERMANENT_DWELL_DURATION:
                        this.PermanentDwellDuration = (bool)value.Item2;
                        break;
                    case DwellType.ACTIVE:
                        activeValue = (bool)value.Item2;
                        break;
                }
            }

            // Applied after the loop so that ACTIVE false clears the preferred phase wherever it
            // appears in the array.
            if (!activeValue)
            {
                this.PreferredDwellPhase = null;
            }
        }

        protected override byte[] GetMessageBody()
        {           
            var body = new List<byte> { (byte)this.SequenceNumber, (byte)this.UserId };
            body.AddRange(ScatsUtils.UshortToWordBytes(this.SiteId));
            body.Add(this.PreferredDwellPhase == null ? (byte)0 : (byte)this.PreferredDwellPhase);
            if (this.PreferredDwellPhase == null)
            {
                this.AlternateDwellPhases = 0;
                this.DwellDuration = 0;
                this.PermanentDwellDuration = false;
            }
            body.Add(this.AlternateDwellPhases);
            if (this.PermanentDwellDuration)
            {
                this.DwellDuration = PermanentDwellDurationValue;
            }
            body.AddRange(ScatsUtils.UshortToWordBytes((ushort)this.DwellDuration));
            return body.ToArray();
        }

        protected override string ValidationError()
        {
            // DwellDuration must be 0 to 900 or exactly 65535; for example 120 passes and 901
            // fails.
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                ScatsValidation.UserIdValidation(UserId) ??
                ScatsValidation.RangeAndSpecificValueValidation(this.DwellDuration, 0, MaxDwellDuration, PermanentDwellDurationValue, nameof(DwellDuration));
        }
    }
}
