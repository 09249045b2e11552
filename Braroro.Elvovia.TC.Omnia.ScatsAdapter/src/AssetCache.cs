/*
 * Keeps each asset type's list of assets in memory so repeated requests skip the status map. A
 * list is loaded on first request and reloaded once its entry expires five minutes after it was
 * stored.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public class AssetCache : IAssetCache
    {
        private readonly MemoryCache _cache;
        private readonly IStatusMap _statusMap;

        private readonly object _lk = new object();

        public AssetCache(IStatusMap statusMap)
        {
            _cache = new MemoryCache(new MemoryCacheOptions());
            _statusMap = statusMap;
        }

        public IReadOnlyList<Asset> GetByType(AssetType assetType)
        {
            // The lock makes the check and load happen as one step, so callers racing on a missing
            // type cause a single status-map load.
            lock (_lk)
            {
                if (!_cache.TryGetValue(assetType, out List<Asset> result))
                {
                    result = _statusMap.Asset.GetAll(assetType)?.ToList() ?? new List<Asset>();
                    // A null from GetAll is stored as an empty list, so it is not fetched again
                    // until it expires.
                    _cache.Set(assetType, result, System.TimeSpan.FromMinutes(5));
                }
                return result;
            }
        }
    }
}
