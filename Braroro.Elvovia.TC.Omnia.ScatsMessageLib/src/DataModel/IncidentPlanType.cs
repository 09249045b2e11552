namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Parameter keys of an incident plan command. Keys only, never sent.
  /// </summary>
  public enum IncidentPlanType
  {
    REQUEST_TYPE = 0,
    ON_ACTION = 1,
    OFF_ACTION = 2,
    INCIDENT_PLAN_ID = 3,
    INCIDENT_PLAN_NAME = 4,
    DURATION = 5,
    COMMENT = 6,
    ACTIVE = 7
  }
}
