/*
 * Places a site id within a subsystem and an area, each held in one byte.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class RegionSiteInfos
  {
    public ushort SiteId { get; set; }
    public byte SubsystemNumber { get; set; }
    public byte AreaNumber { get; set; }
  }
}
