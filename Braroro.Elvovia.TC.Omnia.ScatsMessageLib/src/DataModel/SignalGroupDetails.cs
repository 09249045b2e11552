/*
 * Describes a signal group by number, direction type, display box, and entry and exit arm numbers.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SignalGroupDetails
  {
    public int SignalGroupNumber { get; set; }
    public SignalGroupDirectionType Type { get; set; }
    public SignalGroupBox DisplayInBox { get; set; }
    public int EntryArmNumber { get; set; }
    public int ExitArmNumber { get; set; }
  }
}
