/*
 * A polyline held as a flat list of ints, empty on construction.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class Polyline
  {
    public Polyline() => Points = new List<int>();
    public List<int> Points { get; set; }
  }
}
