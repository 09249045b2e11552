namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Detector count request type, sent as one byte.
  /// </summary>
  public enum DetectorCountRequestType
  {
    IDL = 0
  }
}
