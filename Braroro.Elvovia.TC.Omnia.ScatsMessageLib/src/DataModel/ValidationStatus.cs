namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Licence validation status byte; version fields follow only a valid-licence acknowledgement.
  /// </summary>
  public enum ValidationStatus
  {
    ACK_Valid_licence = 0
  }
}
