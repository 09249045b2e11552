/*
 * Split and offset plan numbers for a site.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SitePlanNumbers
  {
    public ushort SplitPlanNumber { get; set; }
    public ushort OffsetPlanNumber { get; set; }
  }
}
