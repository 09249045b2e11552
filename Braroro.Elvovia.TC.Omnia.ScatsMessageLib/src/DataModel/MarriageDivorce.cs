/*
 * Collects a marriage/divorce lock or trim command: the selection, a lock duration and a permanent
 * lock flag, set one parameter at a time through SetValue for the types in ValidTypes.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class MarriageDivorce : ILocksAndTrims
    {
        public static LocksAndTrimsType[] ValidTypes => new LocksAndTrimsType[]{
            LocksAndTrimsType.MARRIAGE_DIVORCE_SELECTION,
            LocksAndTrimsType.MARRIAGE_DIVORCE_LOCK_DURATION,
            LocksAndTrimsType.PERMANENT_MARRIAGE_DIVORCE_LOCK
        };

        public MarriageDivorceSelectionType? MarriageDivorceSelection { get; set; }

        public int MarriageDivorceLockDuration { get; set; }

        public bool PermanentMarriageDivorceLock { get; set; }

        /// <summary>
        /// Returns true once a value for one of the three ValidTypes is stored, and false for any
        /// other type.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {

            switch (type)
            {
                case LocksAndTrimsType.MARRIAGE_DIVORCE_SELECTION:
                    // The text is trimmed and upper-cased before Enum.TryParse, which also accepts
                    // numeric strings. Null or unparseable text throws ValidationException rather
                    // than returning false, because the type itself matched.
                    if (value != null && Enum.TryParse<MarriageDivorceSelectionType>(value.ToString().Trim().ToUpper(), out MarriageDivorceSelectionType parsedValue))
                    {
                        MarriageDivorceSelection = parsedValue;
                    }
                    else
                    {
                        throw new ValidationException($"Locks And Trims Command Parameter {type.ToString()}=\"{value?.ToString()}\" not supported");
                    }
                    return true;
                case LocksAndTrimsType.MARRIAGE_DIVORCE_LOCK_DURATION:
                    // Direct unboxing: a non-int value throws InvalidCastException and null throws
                    // NullReferenceException.
                    MarriageDivorceLockDuration = (int)value;
                    return true;
                case LocksAndTrimsType.PERMANENT_MARRIAGE_DIVORCE_LOCK:
                    PermanentMarriageDivorceLock = (bool)value;
                    return true;
                default:
                    return false;
            }
        }
    }
}
