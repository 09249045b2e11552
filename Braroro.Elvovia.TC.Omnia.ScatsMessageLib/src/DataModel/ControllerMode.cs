/*
 * Controller operating modes numbered 0 to 7, held in SiteSpecialFacilities.ControllerMode.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public enum ControllerMode
  {
    Isolated = 0,
    Flexilink = 1,
    Masterlink = 2,
    HurryCall = 3,
    PoliceOff = 4,
    PoliceManual = 5,
    PoliceRed = 6,
    Maintenance = 7
  }
}
