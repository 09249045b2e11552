/*
 * Builds the body of a locks-and-trims request from up to four optional settings: cycle length,
 * subsystem plan, link plan and marriage/divorce. SetParameters fills them from typed key/value
 * pairs, and GetValidProperty creates each settings object the first time one of its keys appears.
 * GetMessageBody writes the addressing header, then a flags byte with one bit per present object,
 * then each present object's section in that same bit order. ValidationError checks the fields the
 * body reads and makes the same choices: site id or region, plan number or seconds, permanent or
 * timed lock.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging; //Logger
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser
{
    /// <summary>
    /// Locks And Trims (all, some or none)
    /// </summary>
    public class LocksAndTrimsRequest : ScatsRequest
    {
        /// <summary>
        /// Largest timed lock duration the validators accept; it is one below
        /// PermanentDurationValue, so the two never collide.
        /// </summary>
        public const int MaxDuration = 65534;

        /// <summary>
        /// Written into a duration word instead of a timed duration whenever the matching permanent
        /// lock flag is set and Trim is false.
        /// </summary>
        public const int PermanentDurationValue = 65535;

        public override string MinScatsVersionSuppported => "6.9.3"; //OTUGI2+

        public override MessageType MessageType => MessageType.LocksAndTrims;

        /// <summary>
        /// Only the low byte is written to the body, so the cast truncates values above 255.
        /// </summary>
        public ushort SequenceNumber { get; set; } //1 byte

        public ushort UserId { get; set; }

        public ushort SiteId { get; set; } //If 0, region name be used

        /// <summary>
        /// Encoded with StringToBytes at ScatsConstants.MaxRegionNameLength; this and
        /// SubsystemNumber are written and validated only when SiteId is 0.
        /// </summary>
        public string RegionName { get; set; } //6 bytes

        public ushort SubsystemNumber { get; set; } //1 byte

        /// <summary>
        /// Each of the four settings objects below is optional. A non-null one sets its bit in
        /// Flags and adds its section to the body. A null one is left out of the body entirely.
        /// </summary>
        public CycleLength CycleLength { get; set; }

        public SubsystemPlan SubsystemPlan { get; set; }

        public LinkPlan LinkPlan { get; set; }

        public MarriageDivorce MarriageDivorce { get; set; }

        public bool Active { get; set; } //Only when marriage/divorce

        /// <summary>
        /// When true, every duration word in the body is written as 0, whatever lock duration or
        /// permanent flag is set.
        /// </summary>
        public bool Trim { get; set; } //False for locks; true for trims

        /// <summary>
        /// Convert to Request Object of this type
        /// </summary>
        public void SetParameters(Tuple<LocksAndTrimsType, object>[] values)
        {
            // Nullable, so a missing remove key leaves the plan untouched, while an explicit true
            // or false is applied after the loop.
            bool? bSubsystemPlanRemove = null;
            bool? bLinkPlanRemove = null;
            // Each pair is handled on its own. A failing cast or setter is logged as a warning,
            // and the remaining pairs are still applied.
            foreach (var tuple in values)
            {
                try
                {
                    switch (tuple.Item1)
                    {
                        case LocksAndTrimsType.REMOVE_SUBSYSTEM_PLAN_LOCK:
                            bSubsystemPlanRemove = (bool)tuple.Item2;
                            break;
                        case LocksAndTrimsType.REMOVE_LINK_PLAN_LOCK:
                            bLinkPlanRemove = (bool)tuple.Item2;
                            break;
                        case LocksAndTrimsType.ACTIVE:
                            Active = (bool)tuple.Item2;
                            break;
                        case LocksAndTrimsType.TRIM:
                            Trim = (bool)tuple.Item2;
                            break;
                        default:
                            // Any other key goes to the settings object whose ValidTypes contains
                            // it. The lookup creates that object if it is missing, so one key such
                            // as a cycle length value is enough to switch its section on. Keys
                            // that no object claims return null and are ignored.
                            var valueProperty = GetValidProperty(tuple.Item1);
                            valueProperty?.SetValue(tuple.Item1, tuple.Item2);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Locks And Trims Command Parameter {tuple.Item1}=\" {tuple.Item2}\" (site \"{SiteId}\") not valid: {ex.Message}", ex);
                }
            }
            // Applied after all pairs, so the outcome does not depend on where the remove key sits
            // in the array. SetRemove receives the object built so far, which may still be null,
            // and its result replaces the property.
            if (bSubsystemPlanRemove != null)
            {
                SubsystemPlan = DataModel.SubsystemPlan.SetRemove(SubsystemPlan, bSubsystemPlanRemove.Value);
            }
            if (bLinkPlanRemove != null)
            {
                LinkPlan = DataModel.LinkPlan.SetRemove(LinkPlan, bLinkPlanRemove.Value);
            }
        }

        /// <summary>
        /// Checks the four ValidTypes lists in a fixed order and returns the first match. A new
        /// instance is assigned when the property is null, so the caller's setter never runs on
        /// null. A key listed by more than one object goes to the one checked first.
        /// </summary>
        private ILocksAndTrims GetValidProperty(LocksAndTrimsType type)
        {
            if (CycleLength.ValidTypes.Contains(type))
            {
                return CycleLength ?? (CycleLength = new CycleLength());
            }
            if (DataModel.SubsystemPlan.ValidTypes.Contains(type))
            {
                return SubsystemPlan ?? (SubsystemPlan = new SubsystemPlan());
            }
            if (DataModel.LinkPlan.ValidTypes.Contains(type))
            {
                return LinkPlan ?? (LinkPlan = new LinkPlan());
            }
            if (DataModel.MarriageDivorce.ValidTypes.Contains(type))
            {
                return MarriageDivorce ?? (MarriageDivorce = new MarriageDivorce());
            }
            return null;
        }

        protected override byte[] GetMessageBody()
        {
            // Header layout: sequence byte, addressing byte (1 = site id, 0 = region), user byte,
            // then either the region name bytes plus a subsystem byte or a site id word.
            var lsBytes = new List<byte> { (byte)SequenceNumber };
            var useSiteId = (SiteId != 0);
            lsBytes.Add((byte)(useSiteId ? 1 : 0));
            lsBytes.Add((byte)UserId);
            if (!useSiteId)
            {
                lsBytes.AddRange(ScatsUtils.StringToBytes(RegionName, ScatsConstants.MaxRegionNameLength));
                lsBytes.Add((byte)SubsystemNumber);
            }
            else
            {
                lsBytes.AddRange(ScatsUtils.UshortToWordBytes(SiteId));
            }
            // Flags must follow the address and come before the sections. The sections below are
            // appended in bit order 1, 2, 4, 8 to match it.
            lsBytes.Add(Flags);
            if (CycleLength != null)
            {
                // A non-zero plan number wins over seconds, and a plan number above 20 is reduced
                // by 20 before sending. Example: plan 23 is sent as 3, plan 12 as 12, and with
                // plan 0 and 90 seconds the word holds 90.
                var cycle = CycleLength.CycleLengthPlan != 0 ? CycleLength.CycleLengthPlan : CycleLength.CycleLengthInSeconds;
                if ((CycleLength.CycleLengthPlan != 0) && (cycle > 20)) cycle -= 20;
                lsBytes.AddRange(ScatsUtils.UshortToWordBytes((ushort)cycle));
                int duration = 0;
                // A zero cycle word always goes with a zero duration, even when a permanent lock
                // is set.
                if (cycle != 0)//Only with value <> 0
                {
                    if (Trim)//Force lock=0 in case of Trim
                    {
                        duration = 0;
                    }
                    else
                    {
                        duration = CycleLength.PermanentCycleLengthLock ? LocksAndTrimsRequest.PermanentDurationValue : CycleLength.CycleLengthLockDuration;
                    }
                }
                lsBytes.AddRange(ScatsUtils.UshortToWordBytes((ushort)duration));
            }
            // Section of one value byte and one duration word; only SetSubsystemPlan carries a
            // duration. Plan numbers are sent one higher, so plan 0 goes out as 1.
            // ActiveSubsystemPlan sends the enum's own numeric value, and any other action sends 0
            // with duration 0.
            if (SubsystemPlan != null)
            {
                var subsystemPlanValue = 0;
                var subsystemPlanDuration = 0;
                switch (SubsystemPlan.ActionType)
                {
                    case SubsystemPlanActionType.ActiveSubsystemPlan:
                        subsystemPlanValue = (ushort)SubsystemPlan.ActionType;
                        break;
                    case SubsystemPlanActionType.SetSubsystemPlan:
                        subsystemPlanValue = (ushort)(SubsystemPlan.SubsystemPlanNumber + 1);
                        if (Trim)//Force lock=0 in case of Trim
                        {
                            subsystemPlanDuration = 0;
                        }
                        else
                        {
                            subsystemPlanDuration = SubsystemPlan.PermanentSubsystemPlanLock ? LocksAndTrimsRequest.PermanentDurationValue : SubsystemPlan.SubsystemPlanLockDuration;
                        }
                        break;
                    case SubsystemPlanActionType.RemoveSubsystemPlanLock:
                        break;
                    default:
                        break;
                }
                lsBytes.Add((byte)subsystemPlanValue);
                lsBytes.AddRange(ScatsUtils.UshortToWordBytes((ushort)subsystemPlanDuration));
            }
            // Same layout as the subsystem section, except that the value byte also carries the
            // offset selection.
            if (LinkPlan != null)
            {
                var linkPlanValue = 0;
                var linkPlanDuration = 0;
                switch (LinkPlan.ActionType)
                {
                    case LinkPlanActionType.ActiveLinkPlan:
                        linkPlanValue = (ushort)LinkPlan.ActionType;
                        break;
                    case LinkPlanActionType.SetLinkPlan:
                        linkPlanValue = (ushort)(LinkPlan.LinkPlanNumber + 1);
                        if (Trim)//Force lock=0 in case of Trim
                        {
                            linkPlanDuration = 0;
                        }
                        else
                        {
                            linkPlanDuration = LinkPlan.PermanentLinkPlanLock ? LocksAndTrimsRequest.PermanentDurationValue : LinkPlan.LinkPlanLockDuration;
                        }
                        break;
                    case LinkPlanActionType.RemoveLinkPlanLock:
                        break;
                    default:
                        break;
                }
                //Add offset value
                var offsetValue = ((int)LinkPlan.OffsetSelection) << 6;
                // The offset selection sits in bits 6 and 7 above the plan value, and the byte
                // cast drops any higher bits. Example: plan 3 with an offset selection of numeric
                // value 2 gives (3 + 1) | 128 = 132.
                linkPlanValue |= offsetValue;
                lsBytes.Add((byte)linkPlanValue);
                lsBytes.AddRange(ScatsUtils.UshortToWordBytes((ushort)linkPlanDuration));
            }
            // Writes the selection byte and then a duration word. The selection's Value is read
            // here, and MariageDivorceLockTimeValidation checks beforehand that the selection is
            // not null.
            if (MarriageDivorce != null)
            {
                lsBytes.Add((byte)MarriageDivorce.MarriageDivorceSelection.Value);
                if (Trim)//Force lock=0 in case of Trim
                {
                    lsBytes.AddRange(ScatsUtils.UshortToWordBytes((ushort)0));
                }
                else
                {
                    var marriageDivorceValue = MarriageDivorce.PermanentMarriageDivorceLock ? LocksAndTrimsRequest.PermanentDurationValue : MarriageDivorce.MarriageDivorceLockDuration;
                    lsBytes.AddRange(ScatsUtils.UshortToWordBytes((ushort)marriageDivorceValue));
                }
            }
            return lsBytes.ToArray();
        }

        /// <summary>
        /// Bit 1 is cycle length, 2 is subsystem plan, 4 is link plan and 8 is marriage/divorce.
        /// Example: with only CycleLength and LinkPlan present the byte is 5.
        /// </summary>
        private byte Flags => (byte)(
            (CycleLength != null ? 1 : 0) |
            (SubsystemPlan != null ? 2 : 0) |
            (LinkPlan != null ? 4 : 0) |
            (MarriageDivorce != null ? 8 : 0)
            );

        /// <summary>
        /// Returns the first error message found, or null when the request may be sent. Region name
        /// and subsystem number are required only when SiteId is 0, matching the addressing choice
        /// in GetMessageBody. The remaining checks run in order through ?? and stop at the first
        /// non-null result.
        /// </summary>
        protected override string ValidationError()
        {
            //Site
            string strError = ScatsValidation.SiteIdValidation(SiteId, false);
            if (strError == null)
            {
                //Region
                strError = (SiteId == 0) ? ScatsValidation.RegionNameValidation(RegionName, true) : null;
                if (strError == null)
                {
                    //Subsystem
                    strError = (SiteId == 0) ? ScatsValidation.SubsystemNumberValidation(SubsystemNumber, true) : null;
                    if (strError == null)
                    {
                        strError = (
                            ScatsValidation.UserIdValidation(UserId) ??
                            CyclePlanValidation() ??
                            SubsystemPlanValidation() ??
                            LinkPlanValidation() ??
                            MariageDivorceLockTimeValidation()
                            );
                    }
                }
            }
            return strError;
        }

        /// <summary>
        /// Returns null when there is no marriage/divorce section. The selection must be set. The
        /// duration range check is skipped for a permanent lock, because the body then sends
        /// PermanentDurationValue instead.
        /// </summary>
        private string MariageDivorceLockTimeValidation()
        {
            if (MarriageDivorce == null) return null;
            var strError = ScatsValidation.NotNullValidation(MarriageDivorce.MarriageDivorceSelection, "MarriageDivorceSelection");
            if ((strError != null) || (MarriageDivorce.PermanentMarriageDivorceLock)) return strError;
            return ScatsValidation.RangeAndSpecificValueValidation(MarriageDivorce.MarriageDivorceLockDuration, 0, LocksAndTrimsRequest.MaxDuration, LocksAndTrimsRequest.PermanentDurationValue, "MarriageDivorceLockDuration");
        }

        /// <summary>
        /// The plan number is required and range-checked only for SetLinkPlan, the one action whose
        /// number reaches the body. Unless the lock is permanent, the duration is checked against
        /// 0..MaxDuration with PermanentDurationValue as the extra value, even for actions that
        /// send duration 0.
        /// </summary>
        private string LinkPlanValidation()
        {
            string strError = null;
            if (LinkPlan != null)
            {
                //Linkplan
                if (LinkPlan.ActionType == LinkPlanActionType.SetLinkPlan)
                {
                    strError = (ScatsValidation.NotNullValidation(LinkPlan.LinkPlanNumber, "LinkPlanNumber") ??
                        ScatsValidation.RangeValuesValidation((int)LinkPlan.LinkPlanNumber, LinkPlan.MinLinkPlanNumber, LinkPlan.MaxLinkPlanNumber, "LinkPlanNumber"));
                }
                if ((strError == null) && (!LinkPlan.PermanentLinkPlanLock))
                {
                    //Linkplan
                    strError = ScatsValidation.RangeAndSpecificValueValidation(LinkPlan.LinkPlanLockDuration, 0, LocksAndTrimsRequest.MaxDuration, LocksAndTrimsRequest.PermanentDurationValue, "LinkPlanLockDuration");
                }
            }
            return strError;
        }

        private string SubsystemPlanValidation()
        {
            string strError = null;
            if (SubsystemPlan != null)
            {
                //Subsystemplan
                if (SubsystemPlan.ActionType == SubsystemPlanActionType.SetSubsystemPlan)
                {
                    strError = (ScatsValidation.NotNullValidation(SubsystemPlan.SubsystemPlanNumber, "SubsystemPlanNumber") ??
                        ScatsValidation.RangeValuesValidation((int)SubsystemPlan.SubsystemPlanNumber, SubsystemPlan.MinSubsystemPlanNumber, SubsystemPlan.MaxSubsystemPlanNumber, "SubsystemPlanNumber"));
                }
                if ((strError == null) && (!SubsystemPlan.PermanentSubsystemPlanLock))
                {
                    //SubPlan
                    strError = ScatsValidation.RangeAndSpecificValueValidation(SubsystemPlan.SubsystemPlanLockDuration, 0, LocksAndTrimsRequest.MaxDuration, LocksAndTrimsRequest.PermanentDurationValue, "SubsystemPlan.SubsystemPlanLockTime");
                }
            }
            return strError;
        }

        /// <summary>
        /// Checks whichever field GetMessageBody will encode. A non-zero plan number is checked
        /// against MinCyclePlanNumber..MaxCyclePlanNumber; otherwise the seconds are checked
        /// against 0..MaxCycleLength. The duration follows the same permanent-lock rule as the
        /// other sections.
        /// </summary>
        private string CyclePlanValidation()
        {
            if (CycleLength == null) return null;
            var strError = CycleLength.CycleLengthPlan != 0 ? ScatsValidation.RangeValuesValidation(CycleLength.CycleLengthPlan, CycleLength.MinCyclePlanNumber, CycleLength.MaxCyclePlanNumber, "CycleLengthPlan") : ScatsValidation.RangeValuesValidation(CycleLength.CycleLengthInSeconds, 0, CycleLength.MaxCycleLength, "CycleLengthInSeconds");
            if (strError != null) return strError;
            return CycleLength.PermanentCycleLengthLock ? null : ScatsValidation.RangeAndSpecificValueValidation(CycleLength.CycleLengthLockDuration, 0, LocksAndTrimsRequest.MaxDuration, LocksAndTrimsRequest.PermanentDurationValue, "CycleLengthLockDuration");
        }
    }
}
