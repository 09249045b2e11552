using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents
{
    /// <summary>
    /// Hands the diagnostic statuses and alarms of the sites to OMNIA.
    /// </summary>
    public interface ISiteStatusAgent
    {
        /// <summary>
        /// Sends whichever of the two is not null.
        /// </summary>
        void Send(DiagnosticStatusCollection diagnosticStatus, AlarmCollection alarms);
    }
}
