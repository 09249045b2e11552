/*
 * Alarm kinds as single-bit values, each carrying a Description attribute with a readable name and
 * its two-letter code.
 */
using System.ComponentModel;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  /// <summary>
  /// The long base type lets DZ = 0x80000000 (bit 31) stay positive, which an int-based enum could
  /// not hold. Because each alarm is one bit, several can be combined into one mask, though no
  /// Flags attribute is applied.
  /// </summary>
  public enum AlarmType : long
  {
    [Description("Power failure (PF)")] PF = 0x0001,
    [Description("Watchdog (WD)")] WD = 0x0002,
    [Description("Blackout (BO)")] BO = 0x0004,
    [Description("Overdue message (OD)")] OD = 0x0008,
    [Description("Long clearance (LC)")] LC = 0x0010,
    [Description("Short clearance (SC)")] SC = 0x0020,
    [Description("Stopped talking (ST)")] ST = 0x0040,
    [Description("Alarms parked (PK)")] PK = 0x0080,
    [Description("Checksum (CK)")] CK = 0x0100,
    [Description("Bad data (BD)")] BD = 0x0200,
    [Description("Detector alarm (DA)")] DA = 0x0400,
    [Description("RAM update (UD)")] UD = 0x0800,
    [Description("Forced fallback (FL)")] FL = 0x1000,
    [Description("Flashing yellow (FY)")] FY = 0x2000,
    [Description("No carrier (NC)")] NC = 0x4000,
    /// <summary>
    /// Bit 15 has no member; the values skip from 0x4000 to 0x00010000.
    /// </summary>
    [Description("Special facility (SF)")] SF = 0x00010000,
    [Description("Green watchdog (GW)")] GW = 0x00020000,
    [Description("Controller fault (CF)")] CF = 0x00040000,
    [Description("New controller fault (NF)")] NF = 0x00080000,
    [Description("Invalid message (IV)")] IV = 0x00100000,
    [Description("Synchronising (SY)")] SY = 0x00200000,
    [Description("Phase error (PE)")] PE = 0x00400000,
    [Description("Communications error (CE)")] CE = 0x00800000,
    /// <summary>
    /// Bit 24 (0x01000000) has no member.
    /// </summary>
    [Description("Invalid RAM (IR)")] IR = 0x02000000,
    [Description("Green time (GT)")] GT = 0x04000000,
    [Description("Lamp fault (LF)")] LF = 0x08000000,
    [Description("Strategic input (SI)")] SI = 0x10000000,
    [Description("External unit (XU)")] XU = 0x20000000,
    [Description("Inhibit (IH)")] IH = 0x40000000,
    [Description("Output interface (DZ)")] DZ = 0x80000000
  }
}
