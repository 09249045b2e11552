namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Link plan action of a locks-and-trims command. The low bits of the link plan byte send 0 to
  /// remove the lock, the plan number + 1 (2 to 5) to set a plan, and ActiveLinkPlan's own value
  /// (1) to lock the active plan.
  /// </summary>
  public enum LinkPlanActionType
  {
    RemoveLinkPlanLock = 0,
    ActiveLinkPlan = 1,
    SetLinkPlan = 2
  }
}
