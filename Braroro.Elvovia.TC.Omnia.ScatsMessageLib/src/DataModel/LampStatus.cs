namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Lamp status byte of a phase change entry; other values pass through unnamed.
  /// </summary>
  public enum LampStatus
  {
    Amber = 0,
    Red = 1,
    Flashing = 2,
    Green = 3
  }
}
