/*
 * Names a site and the status data options requested for it; the options list is get-only and
 * starts empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteDataTypes
  {
    public SiteDataTypes() => RequestDataOptions = new List<SiteStatusRequestDataOption>();
    public ushort SiteId { get; set; }
    public List<SiteStatusRequestDataOption> RequestDataOptions { get; }
  }
}
