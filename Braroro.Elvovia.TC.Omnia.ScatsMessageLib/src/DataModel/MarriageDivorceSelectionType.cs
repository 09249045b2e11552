namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Marriage/divorce selection byte of a locks-and-trims command; parsed from upper-case text.
  /// </summary>
  public enum MarriageDivorceSelectionType
  {
    MARRY = 1,
    DIVORCE = 2
  }
}
