namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Source of incident plan action lists: the central manager or a region.
  /// </summary>
  public enum SourceType
  {
    CentralManager = 0,
    Region = 1
  }
}
