namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Degree of saturation index, bits 0-2 of a detector congestion byte.
  /// </summary>
  public enum DegreeOfSaturationIndex
  {
  }
}
