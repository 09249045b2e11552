namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Incident plan response type, the 2-bit field at bit 3 of the flags byte.
  /// </summary>
  public enum IncidentPlanResponseType
  {
    ActionListData = 0,
    PlanData = 1,
    StatusUpdate = 2
  }
}
