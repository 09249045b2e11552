namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Type byte of a file transfer.
  /// </summary>
  public enum FileType
  {
    LOG = 0
  }
}
