/*
 * Signal group states keyed by group number, split into vehicle and pedestrian dictionaries that
 * start empty. The constants give 24 signal groups and 8 walks as maximums.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteSignalGroupData
  {
    public const int MaxSignalGroups = 24;
    public const int MaxWalks = 8;

    public SiteSignalGroupData()
    {
      VehicleSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
      PedestrianSignalGroupsStatus = new Dictionary<int, SignalGroupStatus>();
    }

    public IDictionary<int, SignalGroupStatus> VehicleSignalGroupsStatus { get; }

    public IDictionary<int, SignalGroupStatus> PedestrianSignalGroupsStatus { get; }
  }
}
