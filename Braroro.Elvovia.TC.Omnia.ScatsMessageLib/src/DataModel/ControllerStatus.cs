namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// 0 means success; an error code has bit 7 set (0x80 and up), and codes above 0x90 are read as
  /// 0x90.
  /// </summary>
  public enum ControllerStatus
  {
    Success = 0
  }
}
