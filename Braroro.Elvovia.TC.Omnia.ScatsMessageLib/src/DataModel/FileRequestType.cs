namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Step of a file transfer: open, read the segments, close.
  /// </summary>
  public enum FileRequestType
  {
    Open = 0,
    Read = 1,
    Close = 2
  }
}
