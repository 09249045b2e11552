/*
 * Pairs a route number with its route status.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class LoadedRoute
  {
    public ushort RouteNumber { get; set; }
    public RouteStatus RouteStatus { get; set; }
  }
}
