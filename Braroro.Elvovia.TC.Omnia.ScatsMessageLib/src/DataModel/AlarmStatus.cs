/*
 * Two-state alarm flag where zero is off and one is on.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum AlarmStatus
  {
    Off = 0,
    On = 1
  }
}
