/*
 * Site id paired with its phase data and lamp status.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteStatusPhaseChange
  {
    public ushort SiteId { get; set; }
    public PhaseData PhaseData { get; set; }
    public LampStatus LampStatus { get; set; }
  }
}
