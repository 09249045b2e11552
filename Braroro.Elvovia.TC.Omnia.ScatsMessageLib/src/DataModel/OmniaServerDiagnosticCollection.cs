/*
 * Groups diagnostic statuses, alarms and an asset type into one container of public fields.
 */
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
#pragma warning disable 1591
  public class OmniaServerDiagnosticCollection
  {
    public DiagnosticStatusCollection Diagnostics;
    public AlarmCollection Alarms;
    public AssetType Type;
  }
}
