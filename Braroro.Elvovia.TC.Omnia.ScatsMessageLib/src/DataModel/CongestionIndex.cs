/*
 * Congestion index codes; the values are not contiguous, so 5, 6 and 9 to 13 have no name but
 * still cast to this enum unchanged.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum CongestionIndex
  {
    LightTrafficAndLowCycleLength = 0,
    MediumTrafficAndMediumCycleLength = 1,
    MediumTrafficAndHighCycleLength = 2,
    HeavyTrafficAndHighCycleLength = 3,
    LowCycleLengthWarning = 4,
    CongestionWarning = 7,
    Fallback = 8,
    UnusedSubsystem = 14
  }
}
