using System;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class CommandMessageParser : ICommandMessageParser
    {
        private readonly IScatsAdapterConfig config;

        public CommandMessageParser(IScatsAdapterConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// The command's parameters whose keys are IncidentPlanType names set the request; any other
        /// parameter is ignored. The request is sent under the user id of the SCATS protocol settings.
        /// </summary>
        public IncidentPlanRequest ToIncidentPlanRequest(Command command)
        {
            var request = new IncidentPlanRequest
            {
                UserId = config.SCATSProtocol.UserId
            };

            if (command.Parameters != null)
            {
                request.SetParameters(command.Parameters
                    .Where(p => p.Key != null && Enum.IsDefined(typeof(IncidentPlanType), p.Key))
                    .Select(p => Tuple.Create((IncidentPlanType)Enum.Parse(typeof(IncidentPlanType), p.Key), p.Value))
                    .ToArray());
            }

            return request;
        }
    }
}
