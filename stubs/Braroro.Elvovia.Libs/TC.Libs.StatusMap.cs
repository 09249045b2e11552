// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.StatusMap (not served by any registry):
// the assets in the Redis hash "Asset" (field = the asset's Uid in lower case, value = the Asset as JSON).
// In the platform the asset manager fills it; here a user or a test writes it with HSET.
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.DataModels;
using StackExchange.Redis;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IAssetStatusMap
    {
        /// <summary>The asset of that Uid, or null.</summary>
        Asset Get(string uid);

        /// <summary>The asset of that ExternalId, SystemUid and Type, or null.</summary>
        Asset Get(AssetExternalKey key);

        IEnumerable<Asset> GetAll(AssetType type);
    }

    public interface IStatusMap
    {
        IAssetStatusMap Asset { get; }
    }

    public class RedisAssetStatusMap : IAssetStatusMap
    {
        private const string HashKey = "Asset";

        private readonly IConnectionMultiplexer _redis;
        private readonly IJsonSerializer _serializer;

        public RedisAssetStatusMap(IConnectionMultiplexer redis, IJsonSerializer serializer)
        {
            _redis = redis;
            _serializer = serializer;
        }

        public Asset Get(string uid)
        {
            var value = _redis.GetDatabase().HashGet(HashKey, uid);
            return value.IsNull ? null : ToAsset(value);
        }

        public Asset Get(AssetExternalKey key)
        {
            // Uids are compared without regard to case, as the hash fields are the lower-cased uids.
            return All().FirstOrDefault(a => a.ExternalId == key.ExternalId && a.Type == key.Type
                && string.Equals(a.SystemUid, key.SystemUid, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<Asset> GetAll(AssetType type)
        {
            return All().Where(a => a.Type == type).ToList();
        }

        private IEnumerable<Asset> All() => _redis.GetDatabase().HashValues(HashKey).Select(ToAsset);

        private Asset ToAsset(RedisValue value) => (Asset)_serializer.Deserialize(value, typeof(Asset));
    }

    public class RedisStatusMap : IStatusMap
    {
        public RedisStatusMap(IConnectionMultiplexer redis, IJsonSerializer serializer)
        {
            Asset = new RedisAssetStatusMap(redis, serializer);
        }

        public IAssetStatusMap Asset { get; }
    }

    public static class StatusMapDependencyFactoryExtensions
    {
        public static IDependencyFactory UseStatusMap(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.Container.RegisterType(typeof(IStatusMap), typeof(RedisStatusMap), null, true);
            return dependencyFactory;
        }
    }
}
