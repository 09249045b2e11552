namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// State of one signal group.
  /// </summary>
  public enum SignalGroupStatus
  {
  }
}
