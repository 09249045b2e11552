namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Route pre-emption request type byte. Disconnect is sent as Connect with the connect flag
  /// cleared, so its own value never goes out.
  /// </summary>
  public enum RoutePreEmptionRequestType
  {
    Query = 0,
    Monitor = 1,
    Connect = 2,
    Disconnect = 3,
    QueryRoute = 4,
    QuerySite = 5
  }
}
