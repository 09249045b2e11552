/*
 * Site id with a congestion index for each detector, held in a get-only list that starts empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteDetectorsCongestionIndex
  {
    public SiteDetectorsCongestionIndex() => DetectorsCongestionIndex = new List<DetectorCongestionIndex>();
    public ushort SiteId { get; set; }
    public List<DetectorCongestionIndex> DetectorsCongestionIndex { get; }
  }
}
