namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Message type byte of an event log request.
  /// </summary>
  public enum EventLogMessageType
  {
  }
}
