/*
 * Stop (zero) or start (one) request for sending Antts data.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum AnttsRequestType
  {
    StopSendingAnttsData = 0,
    StartSendingAnttsData = 1
  }
}
