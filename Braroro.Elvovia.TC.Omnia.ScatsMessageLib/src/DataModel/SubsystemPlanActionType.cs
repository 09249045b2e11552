namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Subsystem plan action of a locks-and-trims command. The plan byte sends 0 to remove the lock,
  /// the plan number + 1 (2 to 17) to set a plan, and ActiveSubsystemPlan's own value (1) to lock
  /// the active plan.
  /// </summary>
  public enum SubsystemPlanActionType
  {
    RemoveSubsystemPlanLock = 0,
    ActiveSubsystemPlan = 1,
    SetSubsystemPlan = 2
  }
}
