namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Parameter keys of a locks-and-trims command; each section (cycle length, subsystem plan, link
  /// plan, marriage/divorce) claims its own keys in ValidTypes. Keys only, never sent.
  /// </summary>
  public enum LocksAndTrimsType
  {
    CYCLE_LENGTH = 0,
    CYCLE_LENGTH_PLAN = 1,
    CYCLE_LENGTH_LOCK_DURATION = 2,
    PERMANENT_CYCLE_LENGTH_LOCK = 3,
    SUBSYSTEM_PLAN = 4,
    SUBSYSTEM_PLAN_LOCK_DURATION = 5,
    PERMANENT_SUBSYSTEM_PLAN_LOCK = 6,
    REMOVE_SUBSYSTEM_PLAN_LOCK = 7,
    LINK_PLAN = 8,
    LINK_PLAN_OFFSET_SELECTION = 9,
    LINK_PLAN_LOCK_DURATION = 10,
    PERMANENT_LINK_PLAN_LOCK = 11,
    REMOVE_LINK_PLAN_LOCK = 12,
    MARRIAGE_DIVORCE_SELECTION = 13,
    MARRIAGE_DIVORCE_LOCK_DURATION = 14,
    PERMANENT_MARRIAGE_DIVORCE_LOCK = 15,
    ACTIVE = 16,
    TRIM = 17
  }
}
