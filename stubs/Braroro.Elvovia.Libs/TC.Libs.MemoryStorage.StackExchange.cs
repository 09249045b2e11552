// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange (not served
// by any registry): the Redis connection (StackExchange.Redis) that the broker and the status map use,
// made from the "Redis" section of the settings.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using global::StackExchange.Redis;

namespace Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange
{
    [ConfigSection("Redis")]
    public class RedisConfig
    {
        /// <summary>A StackExchange.Redis configuration string, such as "127.0.0.1:6379".</summary>
        public string Configuration { get; set; } = "127.0.0.1:6379";
    }

    public static class StackExchangeDependencyFactoryExtensions
    {
        public static IDependencyFactory UseStackExchange(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.RegisterConfig<RedisConfig, RedisConfig>();
            dependencyFactory.Container.RegisterFactory(typeof(IConnectionMultiplexer), null,
                r => ConnectionMultiplexer.Connect(r.Resolve<RedisConfig>().Configuration), true);
            return dependencyFactory;
        }
    }
}
