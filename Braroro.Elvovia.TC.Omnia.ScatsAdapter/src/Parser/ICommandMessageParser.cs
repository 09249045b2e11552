using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    /// <summary>
    /// Turns OMNIA commands into SCATS requests.
    /// </summary>
    public interface ICommandMessageParser
    {
        IncidentPlanRequest ToIncidentPlanRequest(Command command);
    }
}
