/*
 * A numbered railway line made of polylines; the list starts empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class RailwayLineRecord
  {
    public RailwayLineRecord() => RailwayLines = new List<Polyline>();
    public int RailwayLineNumber { get; set; }
    public List<Polyline> RailwayLines { get; set; }
  }
}
