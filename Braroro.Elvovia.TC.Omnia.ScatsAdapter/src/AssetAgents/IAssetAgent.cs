using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    /// <summary>
    /// Keeps the assets of one type in line with the site graphics of SCATS; registered under the
    /// asset type's name.
    /// </summary>
    public interface IAssetAgent
    {
        /// <summary>
        /// Sends the add, update and delete requests that the site graphics call for.
        /// </summary>
        void Send(SiteGraphicsResponse response);

        /// <summary>
        /// Forgets an asset sent to the asset manager once its reply has come.
        /// </summary>
        bool Remove(Asset asset);
    }
}
