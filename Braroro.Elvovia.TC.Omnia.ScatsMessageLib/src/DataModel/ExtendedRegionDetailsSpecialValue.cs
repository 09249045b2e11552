namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Region number byte 255 ends the region list, as in the region details reply.
  /// </summary>
  public enum ExtendedRegionDetailsSpecialValue
  {
    EndOfList = 255
  }
}
