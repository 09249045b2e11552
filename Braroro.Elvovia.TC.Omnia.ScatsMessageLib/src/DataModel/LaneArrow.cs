namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Arrow of a lane: the lane direction bits come three to a lane, so the value is 0 to 2.
  /// </summary>
  public enum LaneArrow
  {
  }
}
