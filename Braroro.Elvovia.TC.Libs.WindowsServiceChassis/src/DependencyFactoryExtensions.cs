/*
 * Registers a fixed bundle of library integrations on a dependency factory through one extension
 * method, so a service host can enable logging, IO, config, JSON, serialization, messaging,
 * pub/sub, memory storage, status mapping, mapping and a REST client in one call.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Config.Json;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Protobuf;
using Braroro.Elvovia.TC.Libs.Json.Newtonsoft;
using Braroro.Elvovia.TC.Libs.Logging.Serilog;
using Braroro.Elvovia.TC.Libs.Mapping.AutoMapper;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Libs.Rest.Microsoft;
using Braroro.Elvovia.TC.Libs.StatusMap;

namespace Braroro.Elvovia.TC.Libs.WindowsServiceChassis
{
    public static class DependencyFactoryExtensions
    {
        /// <summary>
        /// Works on any IDependencyFactory and hands back the same instance, so callers can keep
        /// chaining, for example into Initialize.
        /// </summary>
        public static IDependencyFactory UseMicroserviceDefaults(this IDependencyFactory dependencyFactory)
        {
            // Registrations run in the order listed, from Serilog first to the Microsoft REST
            // client last.
            dependencyFactory
                .UseSerilog()
                .UseIO()
                .UseJsonConfigAdapter()
                .UseJsonNewtonsoft()
                .UseProtocolSerializer()
                .UseAbstractions()
                .UsePubSub()
                .UseMessageBroker()
                .UseSerialization()
                .UseMemoryStorage()
                .UseStackExchange()
                .UseStatusMap()
                .UseProtobuf()
                .UseAutoMapper()
                .UseMicrosoftRestClient();

            // Returns the original parameter, not the value produced by the last call in the
            // chain.
            return dependencyFactory;
        }
    }
}
