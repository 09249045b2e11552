/*
 * Site id with the detectors reported as congested; the get-only list is created empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteCongestedDetectors
  {
    public SiteCongestedDetectors() => DetectorsCongested = new List<ushort>();
    public ushort SiteId { get; set; }
    public List<ushort> DetectorsCongested { get; }
  }
}
