/*
 * Holds a site's flag states in dictionaries keyed by flag number or Zflag, each created empty.
 */
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteFlagsContent
  {
    /// <summary>
    /// Each numbered flag set has a maximum of 16, though the dictionaries themselves accept any
    /// key.
    /// </summary>
    public const int MaxExtraSpecialFacilityFlags = 16;
    public const int MaxMiscellaneousStatusFlags = 16;
    public const int MaxRemoteSpecialFacilityFlags = 16;
    public IDictionary<int, bool> ExtraSpecialFacilityFlags { get; } = new Dictionary<int, bool>();
    public IDictionary<int, bool> MiscellaneousStatusFlags { get; } = new Dictionary<int, bool>();
    public IDictionary<int, bool> RemoteSpecialFacilityFlags { get; } = new Dictionary<int, bool>();
    public IDictionary<Zflag, bool> ZFlags { get; set; } = new Dictionary<Zflag, bool>();
  }
}
