/*
 * Pairs a site id with its site congestion index.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteCongestion
  {
    public ushort SiteId { get; set; }
    public SiteCongestionIndex SiteCongestionIndex { get; set; }
  }
}
