namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Database query response type, bits 0-2 of the info byte. Column headings and rows fill Result;
  /// an SQL error fills SqlErrorMessage.
  /// </summary>
  public enum QueryResponseType
  {
    Success = 0,
    ColumnHeadings = 1,
    SqlErrorMessage = 2
  }
}
