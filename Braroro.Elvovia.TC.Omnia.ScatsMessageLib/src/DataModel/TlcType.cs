/*
 * Gives each controller type code a member named by its number in words, so a decoded code casts
 * straight to TlcType. A code without a member still casts, but it is then not a defined value and
 * prints as its bare number.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// Controller type code, 1 to 38; codes 28 and 31 to 34 have no member.
  /// </summary>
  public enum TlcType
  {
    ONE = 1,
    TWO = 2,
    THREE = 3,
    FOUR = 4,
    FIVE = 5,
    SIX = 6,
    SEVEN = 7,
    EIGHT = 8,
    NINE = 9,
    TEN = 10,
    ELEVEN = 11,
    TWELVE = 12,
    THIRTEEN = 13,
    FOURTEEN = 14,
    FIFTEEN = 15,
    SIXTEEN = 16,
    SEVENTEEN = 17,
    EIGHTEEN = 18,
    NINETEEN = 19,
    TWENTY = 20,
    TWENTY_ONE = 21,
    TWENTY_TWO = 22,
    TWENTY_THREE = 23,
    TWENTY_FOUR = 24,
    TWENTY_FIVE = 25,
    TWENTY_SIX = 26,
    TWENTY_SEVEN = 27,
    TWENTY_NINE = 29,
    THIRTY = 30,
    THIRTY_FIVE = 35,
    THIRTY_SIX = 36,
    THIRTY_SEVEN = 37,
    THIRTY_EIGHT = 38
  }
}
