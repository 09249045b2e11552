namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    /// <summary>
    /// Carries cycle length lock and trim settings and lets a caller set any one of them through a
    /// LocksAndTrimsType key. ValidTypes lists the four keys that SetValue accepts. The min and max
    /// constants are not enforced inside this class.
    /// </summary>
    public class CycleLength : ILocksAndTrims
    {
        public const int MinCycleLength = 20;

        public const int MaxCycleLength = 240;

        public const int MinCyclePlanNumber = 1;

        public const int MaxCyclePlanNumber = 36;

        /// <summary>
        /// Because this is an expression-bodied property, every read builds a new array, so
        /// changing the returned array does not affect later reads.
        /// </summary>
        public static LocksAndTrimsType[] ValidTypes => new LocksAndTrimsType[]
        {
            LocksAndTrimsType.CYCLE_LENGTH,
            LocksAndTrimsType.CYCLE_LENGTH_PLAN,
            LocksAndTrimsType.CYCLE_LENGTH_LOCK_DURATION,
            LocksAndTrimsType.PERMANENT_CYCLE_LENGTH_LOCK
        };

        public int CycleLengthPlan { get; set; }
        public int CycleLengthInSeconds { get; set; }
        public int CycleLengthLockDuration { get; set; }
        public bool PermanentCycleLengthLock { get; set; }

        /// <summary>
        /// Returns false and changes nothing for any key outside the four listed in ValidTypes.
        /// Three of the cases use direct casts, so a boxed value of another type (for example a
        /// long or a string) throws InvalidCastException instead of returning false.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {
            switch (type)
            {
                case LocksAndTrimsType.CYCLE_LENGTH:
                    this.CycleLengthInSeconds = (int)value;
                    break;
                case LocksAndTrimsType.CYCLE_LENGTH_PLAN:
                    this.CycleLengthPlan = (int)value;
                    break;
                case LocksAndTrimsType.CYCLE_LENGTH_LOCK_DURATION:
                    int duration;
                    // Parsing the text form accepts either a boxed int or a numeric string: 90 or
                    // "90" both store 90. Any text that does not parse, such as "abc", stores 0.
                    this.CycleLengthLockDuration = int.TryParse(value.ToString(), out duration) ? duration : 0;
                    break;
                case LocksAndTrimsType.PERMANENT_CYCLE_LENGTH_LOCK:
                    this.PermanentCycleLengthLock = (bool)value;
                    break;
                default: return false;
            }

            return true;
        }
    }
}
