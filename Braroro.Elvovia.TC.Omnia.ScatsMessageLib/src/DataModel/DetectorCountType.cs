namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Count type byte of a detector count response.
  /// </summary>
  public enum DetectorCountType
  {
  }
}
