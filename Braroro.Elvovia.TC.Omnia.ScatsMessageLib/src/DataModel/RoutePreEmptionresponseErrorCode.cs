namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Whole route pre-emption status byte when its bit 7 is set.
  /// </summary>
  public enum RoutePreEmptionresponseErrorCode
  {
  }
}
