/*
 * Distinguishes a full alarm update (zero) from a partial one (one).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum AlarmUpdateType
  {
    FullUpdate = 0,
    PartialUpdate = 1
  }
}
