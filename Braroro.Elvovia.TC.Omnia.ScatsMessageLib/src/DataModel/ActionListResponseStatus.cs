/*
 * Result codes for an action list request: zero means success, and each other value names one
 * cause of failure.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum ActionListResponseStatus
  {
    Success = 0,
    RegionOrSiteNotFound = 1,
    InvalidActionListNumber = 2,
    FileReadError = 3,
    ActionListNumberNotFound = 4,
    CommandErrorInActionList = 5
  }
}
