using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public interface IAssetCache
    {
        /// <summary>
        /// The assets of the type; never null.
        /// </summary>
        IReadOnlyList<Asset> GetByType(AssetType assetType);
    }
}
