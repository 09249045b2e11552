/*
 * Same shape as SiteSignalGroupData: vehicle and pedestrian signal group states keyed by number,
 * in get-only dictionaries that start empty. The constants give 24 vehicle and 8 pedestrian groups
 * as maximums.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteSignalGroupsData
  {
    public const int MaxSignalGroupsVehicle = 24;
    public const int MaxSignalGroupsPedestrian = 8;

    public SiteSignalGroupsData()
    {
      VehicleSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
      PedestrianSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
    }

    public IDictionary<int, SignalGroupStatus> VehicleSignalGroupsStatus { get; }
    public IDictionary<int, SignalGroupStatus> PedestrianSignalGroupsStatus { get; }
  }
}
