/*
 * Public-field plan description for a site. stageStarts begins as seven entries of -1, and both
 * stage lists start empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
#pragma warning disable 1591
  public class PlanDescr
  {
    public int siteId;
    public int perc;
    public int cl;
    public List<int> stageOrder = new List<int>();
    public List<int> stagePerc = new List<int>();
    public int[] stageStarts = new int[] { -1, -1, -1, -1, -1, -1, -1 };
  }
}
