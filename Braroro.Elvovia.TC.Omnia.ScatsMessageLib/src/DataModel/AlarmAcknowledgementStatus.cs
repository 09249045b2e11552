/*
 * Acknowledgement state of an alarm, where zero means acknowledged and one means not acknowledged.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum AlarmAcknowledgementStatus
  {
    Acknowledged = 0,
    NotAcknowledged = 1
  }
}
