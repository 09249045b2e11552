namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Error code byte of an error response.
  /// </summary>
  public enum ErrorCode
  {
  }
}
