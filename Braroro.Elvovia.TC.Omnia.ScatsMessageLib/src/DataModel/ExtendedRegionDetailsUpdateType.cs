namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Update type, bit 0 of the extended region details update byte.
  /// </summary>
  public enum ExtendedRegionDetailsUpdateType
  {
  }
}
