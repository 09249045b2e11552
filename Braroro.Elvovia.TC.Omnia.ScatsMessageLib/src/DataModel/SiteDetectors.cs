/*
 * Site id with its detectors; the list is not created here, so it may be null.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteDetectors
  {
    public ushort SiteId { get; set; }
    public List<Detector> Detectors { get; set; }
  }
}
