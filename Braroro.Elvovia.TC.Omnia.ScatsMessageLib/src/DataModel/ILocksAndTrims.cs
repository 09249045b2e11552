namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// A section of a locks-and-trims command; SetValue returns false for a key the section does not
  /// handle.
  /// </summary>
  public interface ILocksAndTrims
  {
    bool SetValue(LocksAndTrimsType type, object value);
  }
}
