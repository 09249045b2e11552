/*
 * Converts a TlcType value into a readable controller model name.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public static class TlcTypeExtensions
  {
    /// <summary>
    /// Maps each listed member to a fixed string; for example, TlcType.THIRTEEN returns "AWA
    /// Delta-4". Each case returns a different string, so a returned name points back to one
    /// member, apart from the default text shared by every unlisted value. Every path returns a
    /// string literal, so the result is never null.
    /// </summary>
    public static string GetTlcTypeName(this TlcType value)
    {
      switch (value)
      {
        case TlcType.ONE:
          return "AWA Delta-2";
        case TlcType.TWO:
          return "Harding Signals PC 200 (a.k.a. Acorn)";
        case TlcType.THREE:
          return "Philips PSF-3";
        case TlcType.FOUR:
          return "Philips PSF-4";
        case TlcType.FIVE:
          return "Philips PTF";
        case TlcType.SIX:
          return "Philips PTF-VC6";
        case TlcType.SEVEN:
          return "AWA Delta-3";
        case TlcType.EIGHT:
          return "AWA Delta-2.5";
        case TlcType.NINE:
          return "Philips PTF-3";
        case TlcType.TEN:
          return "Philips PSF with memory card";
        case TlcType.ELEVEN:
          return "Philips PSF for Victoria";
        case TlcType.TWELVE:
          return "PSC 2000";
        case TlcType.THIRTEEN:
          return "AWA Delta-4";
        case TlcType.FOURTEEN:
          return "AWA Delta-5";
        case TlcType.FIFTEEN:
          return "Philips PSL";
        case TlcType.SIXTEEN:
          return "PCTRAFF or WinTraff controller emulator";
        case TlcType.SEVENTEEN:
          return "Caltrans model 170";
        case TlcType.EIGHTEEN:
          return "QTC";
        case TlcType.NINETEEN:
          return "Aldridge Traffic Systems AB";
        case TlcType.TWENTY:
          return "Plessey SCATMO";
        case TlcType.TWENTY_ONE:
          return "Lane controller (various manufacturers, various types)";
        case TlcType.TWENTY_TWO:
          return "Tyco Delta-5P (re-badged PSC 2000)";
        case TlcType.TWENTY_THREE:
          return "Tyco SCATS Outstation Transmission Unit";
        case TlcType.TWENTY_FOUR:
          return "Eclipse";
        case TlcType.TWENTY_FIVE:
          return "Harding Signals SID";
        case TlcType.TWENTY_SIX:
          return "Caltrans model 2070 – Eagle M52 hardware version";
        case TlcType.TWENTY_SEVEN:
          return "Caltrans model 2070";
        case TlcType.TWENTY_NINE:
          return "ATSC4";
        case TlcType.THIRTY:
          return "Tyco Beacon";
        case TlcType.THIRTY_FIVE:
          return "SCOPE SIU";
        case TlcType.THIRTY_SIX:
          return "Siemens SITRAFFIC sX";
        case TlcType.THIRTY_SEVEN:
          return "BRARORO ITC-2";
        case TlcType.THIRTY_EIGHT:
          return "BRARORO ITC-3";
        // The switch has no members between TWENTY_SEVEN and TWENTY_NINE or between THIRTY and
        // THIRTY_FIVE, so any such value lands here, as does a number with no enum member.
        default:
          return "Unknown (SCATS)";
      }
    }
  }
}
