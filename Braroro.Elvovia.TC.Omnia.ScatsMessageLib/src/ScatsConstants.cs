/*
 * Protocol limits for message sizes and identifier ranges, such as site ids up to 64999 and
 * sequence numbers up to 255, the largest value that fits in one byte.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib
{
  /// <summary>
  /// Constants defined as part of SCATS protocol
  /// </summary>
  public static class ScatsConstants
  {
    public const int MessageHeaderLength = 3;
    public const int MaxMessageDataLength = 1395;
    public const ushort MaxSequenceNumber = 255;
    public const ushort MaxUserId = 200;
    public const ushort MaxWorkstationId = 100;
    public const ushort MaxRouteNumber = 32699;
    public const ushort MaxSiteId = 64999;
    public const ushort MaxRegionNameLength = 6;
    public const ushort MaxSubsystemNumber = 250;
  }
}
