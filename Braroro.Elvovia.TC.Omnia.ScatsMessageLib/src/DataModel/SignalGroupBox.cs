namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Display box of a signal group, one bit of the site graphics signal group word.
  /// </summary>
  public enum SignalGroupBox
  {
  }
}
