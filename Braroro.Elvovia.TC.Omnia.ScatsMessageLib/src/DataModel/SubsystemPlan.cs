/*
 * Collects a subsystem plan lock or trim command: plan number, lock duration, permanent lock flag,
 * and whether to set the plan or remove its lock, filled through SetValue and SetRemove.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class SubsystemPlan : ILocksAndTrims
    {
        /// <summary>
        /// Subsystem plan numbers run from 1 to 16; SetValue stores the number without comparing it
        /// to these bounds.
        /// </summary>
        public const int MinSubsystemPlanNumber = 1;
        public const int MaxSubsystemPlanNumber = 16;

        public static LocksAndTrimsType[] ValidTypes => new LocksAndTrimsType[]{
            LocksAndTrimsType.SUBSYSTEM_PLAN,
            LocksAndTrimsType.SUBSYSTEM_PLAN_LOCK_DURATION,
            LocksAndTrimsType.PERMANENT_SUBSYSTEM_PLAN_LOCK
        };

        public int? SubsystemPlanNumber { get; set; }

        public int SubsystemPlanLockDuration { get; set; }

        public bool PermanentSubsystemPlanLock { get; set; }

        public SubsystemPlanActionType ActionType { get; set; } = SubsystemPlanActionType.SetSubsystemPlan;

        /// <summary>
        /// Returns true after storing a value for one of the three ValidTypes and false for any
        /// other type. Values are unboxed directly, so a wrong boxed type or null throws.
        /// </summary>
        public bool SetValue(LocksAndTrimsType type, object value)
        {

            switch (type)
            {
                case LocksAndTrimsType.SUBSYSTEM_PLAN:
                    SubsystemPlanNumber = (int)value;
                    return true;
                case LocksAndTrimsType.SUBSYSTEM_PLAN_LOCK_DURATION:
                    SubsystemPlanLockDuration = (int)value;
                    return true;
                case LocksAndTrimsType.PERMANENT_SUBSYSTEM_PLAN_LOCK:
                    PermanentSubsystemPlanLock = (bool)value;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// An existing plan keeps its own ActionType and removeAction is ignored. SetRemove(null,
        /// true) creates a plan with RemoveSubsystemPlanLock, and SetRemove(null, false) creates
        /// one with SetSubsystemPlan.
        /// </summary>
        public static SubsystemPlan SetRemove(SubsystemPlan plan, bool removeAction)
        {
            var action = plan != null ? plan.ActionType : removeAction ? SubsystemPlanActionType.RemoveSubsystemPlanLock : SubsystemPlanActionType.SetSubsystemPlan;

            if (plan == null) plan = new SubsystemPlan();

            plan.ActionType = action;

            return plan;
        }
    }
}
