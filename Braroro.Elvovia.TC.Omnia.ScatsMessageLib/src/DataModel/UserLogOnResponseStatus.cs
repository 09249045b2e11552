namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Log-on result: 0xFF is an invalid user id, 0xFE means the connection message limit was
  /// exceeded, and any other status byte is a valid log-on.
  /// </summary>
  public enum UserLogOnResponseStatus
  {
    Valid = 0,
    MaxMsgsPerConnectionExceeded = 0xFE,
    InvalidUserID = 0xFF
  }
}
