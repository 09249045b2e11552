/*
 * Collects a link plan lock or trim command: plan number, offset selection, lock duration,
 * permanent lock flag, and whether to set the plan or remove its lock. Callers fill it one
 * parameter at a time through SetValue, and SetRemove yields an instance whose action is settled.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class LinkPlan : ILocksAndTrims
    {
        public const int MinLinkPlanNumber = 1;
        /// <summary>
        /// Link plan numbers run from 1 to 4; SetValue stores a number without comparing it to
        /// these bounds.
        /// </summary>
        public const int MaxLinkPlanNumber = 4;

        /// <summary>
        /// A new array is built on each read, listing exactly the types that SetValue accepts.
        /// </summary>
        public static LocksAndTrimsType[] ValidTypes => new LocksAndTrimsType[]{
            LocksAndTrimsType.LINK_PLAN,
            LocksAndTrimsType.LINK_PLAN_OFFSET_SELECTION,
            LocksAndTrimsType.LINK_PLAN_LOCK_DURATION,
            LocksAndTrimsType.PERMANENT_LINK_PLAN_LOCK

        };

        public int? LinkPlanNumber { get; set; }

        public LinkPlanOffsetSelection OffsetSelection { get; set; }

        public int LinkPlanLockDuration { get; set; }

       public bool PermanentLinkPlanLock { get; set; }

        /// <summary>
        /// Returns false for any type not handled here, so the caller can try another target.
        /// Numeric and boolean values are unboxed directly, so another boxed type throws
        /// InvalidCastException and null throws NullReferenceException.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {

            switch (type)
            {
                case LocksAndTrimsType.LINK_PLAN:
                    LinkPlanNumber = (int)value;
                    return true;
                case LocksAndTrimsType.LINK_PLAN_OFFSET_SELECTION:
                    if (value!=null && Enum.TryParse<LinkPlanOffsetSelection>(value.ToString().Trim().ToUpper(), out LinkPlanOffsetSelection parsedValue))
                    {
                        OffsetSelection = parsedValue;
                    }
                    else
                    {
                        // Null or unparseable text throws rather than returning false, because the
                        // type itself matched.
                        throw new ValidationException($"Locks And Trims Command Parameter {type.ToString()}=\"{value?.ToString()}\" not supported");
                    }
                    return true;
                case LocksAndTrimsType.LINK_PLAN_LOCK_DURATION:
                    LinkPlanLockDuration = (int)value;
                    return true;
                case LocksAndTrimsType.PERMANENT_LINK_PLAN_LOCK:
                    PermanentLinkPlanLock = (bool)value;
                    return true;
                default:
                    return false;
            }
        }

        public LinkPlanActionType ActionType { get; set; } = LinkPlanActionType.SetLinkPlan;

        /// <summary>
        /// A non-null plan keeps its own ActionType and removeAction is ignored. Only when plan is
        /// null is a new plan made, with RemoveLinkPlanLock when removeAction is true.
        /// </summary>
        public static LinkPlan SetRemove(LinkPlan plan, bool removeAction)
        {
            var action = plan != null ? plan.ActionType : removeAction ? LinkPlanActionType.RemoveLinkPlanLock : LinkPlanActionType.SetLinkPlan;

            if (plan == null) plan = new LinkPlan();

            plan.ActionType = action;

            return plan;
        }
    }
}
