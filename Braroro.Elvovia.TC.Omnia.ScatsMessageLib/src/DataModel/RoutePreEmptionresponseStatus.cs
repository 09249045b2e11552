namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Bit 0 of the route pre-emption status byte; an error code (bit 7) also gives Failure.
  /// </summary>
  public enum RoutePreEmptionresponseStatus
  {
    Failure = 1
  }
}
