/*
 * Describes one phase by name, type and progressive number. The constructor starts
 * SignalGroupsAccociated as an empty list, so it is not null on a new instance.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class PhaseDetail
  {
    public PhaseDetail() => SignalGroupsAccociated = new List<int>();
    public string PhaseName { get; set; }
    public Phase PhaseType { get; set; }
    public int PhaseProgressive { get; set; }
    public List<int> SignalGroupsAccociated { get; set; }
  }
}
