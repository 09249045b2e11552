/*
 * Subsystem number, its congestion index, and whether the site is married.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteSubsystemInfos
  {
    public ushort SubsystemNumber { get; set; }
    public CongestionIndex CongestionIndex { get; set; }
    public bool Married { get; set; }
  }
}
