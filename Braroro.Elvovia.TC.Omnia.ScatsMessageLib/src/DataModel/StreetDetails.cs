/*
 * Street name paired with an index number.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class StreetDetails
  {
    public string StreetName { get; set; }
    public int IndexNumber { get; set; }
  }
}
