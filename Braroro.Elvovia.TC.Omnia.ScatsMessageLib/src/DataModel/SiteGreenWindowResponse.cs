/*
 * Green window status returned for one site.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteGreenWindowresponse
  {
    public ushort SiteId { get; set; }
    public SiteGreenWindowStatus Status { get; set; }
  }
}
