namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Planned lamp status, bits 11-12 of the site status word.
  /// </summary>
  public enum PlannedLampStatusType
  {
    Green = 0,
    Amber = 1,
    Dark = 2
  }
}
