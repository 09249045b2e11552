/*
 * Green window request for a site: a start time up to MaxStartTime (3599), an
 * immediate-introduction flag, a duration, and the phases needing green in a get-only list that
 * starts empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteGreenWindowRequest
  {
    public const ushort MaxStartTime = 3599;
    public SiteGreenWindowRequest() => PhasesRequiringGreenWindow = new List<PhaseBitmask>();
    public ushort SiteId { get; set; }
    public ushort StartTime { get; set; }
    public bool ImmediateIntroduction { get; set; }
    public ushort Duration { get; set; }
    public List<PhaseBitmask> PhasesRequiringGreenWindow { get; }
  }
}
