namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Incident plan action, already shifted into bits 2-6 of the request flags byte. UPDATE_DATA and
  /// DELETE_PLAN both go out as 64 with their sub-code (5 or 4) later in the body, so their own
  /// values are their sub-codes shifted.
  /// </summary>
  public enum IncidentPlanActionType
  {
    REQUEST_ACTION_DATA = 0x00,
    APPLY_INCIDENT_PLAN = 0x04,
    REMOVE_INCIDENT_PLAN = 0x08,
    CLEAR_ERROR_FLAGS = 0x0C,
    DELETE_PLAN = 0x10,
    UPDATE_DATA = 0x14,
    /// <summary>
    /// Asks for the status of the incident plans: the body is the session, the flags and the user
    /// id only.
    /// </summary>
    InquireStatus = 0x18
  }
}
