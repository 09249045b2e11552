/*
 * Special facility values for a site: Y and Z plus and minus values, split and offset plan lock
 * flags, controller mode, and a public bAssigned field.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteSpecialFacilities
  {
    public bool bAssigned;
    public ushort Yplus { get; set; }
    public ushort Yminus { get; set; }
    public ushort Zplus { get; set; }
    public ushort Zminus { get; set; }
    public bool SplitPlanLocked { get; set; }
    public bool OffsetPlanLocked { get; set; }
    public ControllerMode ControllerMode { get; set; }
  }
}
