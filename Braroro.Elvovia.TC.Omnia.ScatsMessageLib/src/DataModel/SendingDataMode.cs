namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Sending mode of a strategic monitor request; it shares one byte with the request type bits.
  /// </summary>
  public enum SendingDataMode
  {
  }
}
