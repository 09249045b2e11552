/*
 * Publishes diagnostic statuses and alarms to OMNIA through the message broker. Each non-null
 * collection goes out on the topic that the adapter configuration names for it.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents
{
    /// <summary>
    /// Publishes diagnostic statuses and alarms on their message broker topics.
    /// </summary>
    public class SiteStatusAgent : ISiteStatusAgent
    {
        private readonly IMessageBroker messageBroker;
        private readonly IScatsAdapterConfig config;

        public SiteStatusAgent(IMessageBroker messageBroker, IScatsAdapterConfig config)
        {
            this.messageBroker = messageBroker;
            this.config = config;
        }

        public void Send(DiagnosticStatusCollection diagnosticStatus, AlarmCollection alarms)
        {
            // Each collection is checked on its own. A call with only alarms still publishes them,
            // a call with both null sends nothing, and when both are given the diagnostic statuses
            // are sent first.
            if (diagnosticStatus != null)
            {
                messageBroker.Send(config.MessageBrokerTopicSendDiagnosticStatus, diagnosticStatus);
            }

            if (alarms != null)
            {
                messageBroker.Send(config.MessageBrokerTopicSendAlarm, alarms);
            }
        }
    }
}
