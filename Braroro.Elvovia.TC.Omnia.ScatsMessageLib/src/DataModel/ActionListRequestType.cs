/*
 * Tells whether an action list request targets a whole region (zero) or a single site (one).
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum ActionListRequestType
  {
    Region = 0,
    Site = 1
  }
}
