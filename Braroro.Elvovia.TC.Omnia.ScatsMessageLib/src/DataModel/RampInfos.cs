/*
 * Ramp number, the site of its controller and a red time; MaxRampNumber gives 1023 as the highest
 * ramp number.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class RampInfos
  {
    public const ushort MaxRampNumber = 1023;
    public ushort RampNumber { get; set; }
    public ushort RampControllerSiteId { get; set; }
    public ushort RedTime { get; set; }
  }
}
