namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Flow ratio index, bits 3-5 of a detector congestion byte.
  /// </summary>
  public enum FlowRatioIndex
  {
  }
}
