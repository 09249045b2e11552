/*
 * Wires the adapter's dependencies into the container when the factory initializes: the OAuth2
 * REST support, the configuration, the command parser, the asset agents, the hosted service and
 * the asset preloading.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.UseRestOAuth2();

            this.RegisterConfig<IScatsAdapterConfig, ScatsAdapterConfig>();
            this.RegisterTypeAsSingleton<ICommandMessageParser, CommandMessageParser>();

            // Each agent is registered under its AssetType name, so the three IAssetAgent
            // implementations can sit side by side and be chosen by that key.
            RegisterTypeAsSingleton<IAssetAgent, SignalGroupAgent>(AssetType.SignalGroup.ToString());
            RegisterTypeAsSingleton<IAssetAgent, TrafficDetectorAgent>(AssetType.TrafficDetector.ToString());
            RegisterTypeAsSingleton<IAssetAgent, PhaseAgent>(AssetType.Phase.ToString());
            RegisterType<Agents.ISiteStatusAgent, Agents.SiteStatusAgent>();
            
            this.RegisterService<ScatsAdapter>();

            //Preload status
            this.RegisterType<IMemoryEntityStarter, MemoryEntityStarter<Asset>>("Asset");
            // As a singleton, every consumer shares one cache, one expiry window and one lock.
            RegisterTypeAsSingleton<IAssetCache, AssetCache>();
        }
    }
}
