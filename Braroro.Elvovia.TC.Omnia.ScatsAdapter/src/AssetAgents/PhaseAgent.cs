/*
 * Turns the phase record of a site-graphics response into new phase assets for one traffic light
 * controller. GetAssets finds the controller asset by its site external id and fills the inherited
 * omniaAssets list with cached phases already linked to that controller's Uid. It then runs
 * CheckPhase for each reported phase. CheckPhase drops matched phases from omniaAssets and builds
 * an asset only for phases that are neither cached nor already in sendAssets. Each new phase is
 * recorded in sendAssets, keyed by external id with the site id as value, so sendAssets shared
 * across calls stops the same phase being created twice.
 */
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    /// <summary>
    /// Listen to configured endpoint, process phase messages.
    /// </summary>
    internal class PhaseAgent : AssetAgentBase
    {
        public PhaseAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config, IAssetCache assetCache) : base(messageBroker, statusMap, config, assetCache)
        {
        }

        /// <summary>
        /// Process raw message and return list of asset to be send as collection update.
        /// </summary>
        /// <param name="response">raw message</param>
        /// <returns>list of asset</returns>
        protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
        {
            var res = new List<Asset>();
            // A response without a phase record, or with an empty one, yields an empty list.
            if (!response.Data.ContainsKey(SiteGraphicsRecordType.Phase))
            {
                return res;
            }

            var phases = (SiteGraphicsPhaseRecord)response.Data[SiteGraphicsRecordType.Phase];
            if (phases.Phases.IsNullOrEmpty())
            {
                return res;
            }

            var siteExternalId = ScatsUtils.GetSiteExternalId(response.SiteId);
            var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.OmniaSystemUid, AssetType.TrafficLightController));
            // Phases are only created under a known controller, because each new phase must be
            // linked to the controller's Uid.
            if (siteAsset == null)
            {
                return res;
            }
            // Rebuilt on every response; after the loop it holds only the cached phases that no
            // reported phase matched.
            omniaAssets = assetCache.GetByType(AssetType.Phase).Where(d => d.AssociatedAssets.ContainsKey("TrafficLightController") && d.AssociatedAssets["TrafficLightController"].Contains(siteAsset.Uid)).ToList();
            foreach (var phase in phases.Phases)
            {
                CheckPhase(phase, response, siteAsset, sendAssets, res);
            }
            return res;
        }

        private void CheckPhase(PhaseDetail phase, SiteGraphicsResponse response, Asset siteAsset, Dictionary<string, int> sendAssets, List<Asset> assets)
        {
            var phaseExternalId = ScatsUtils.GetPhaseExternalId(response.SiteId, phase.PhaseType);
            Asset findPhase = null;
            // A phase matches only on its external id, which is built from the site id and the
            // phase type.
            foreach (var d in omniaAssets)
            {
                if (d.ExternalId == phaseExternalId)
                {
                    findPhase = d;
                    break;
                }
            }
            if (findPhase != null)
            {
                // Removing the match keeps it out of later searches in this response.
                omniaAssets.Remove(findPhase);
                // no changes, skip
                return;
            }

            // The id may already have been created by an earlier phase or response that is not yet
            // cached.
            if (sendAssets.ContainsKey(phaseExternalId))
            {
                return;
            }

            // new phase
            findPhase = new Asset
            {
                Id = siteAsset.Id * 100 + (int)phase.PhaseType,
                ExternalId = phaseExternalId,
                Uid = "",
                Code = phase.PhaseType.ToString(),
                Description = "Phase " + phase.PhaseType.ToString(),
                SystemUid = config.OmniaSystemUid,
                Category = AssetCategoryType.Device,
                Type = AssetType.Phase,
                LastUpdate = Clock.Now,
                Parameters = new List<AssetParameter>
                {
                    new AssetParameter("ProgressId", (int)phase.PhaseType),
                }
            };
            // The Id set above is the controller Id times 100 plus the numeric phase type, e.g.
            // controller Id 12 with phase type value 3 gives 1203.
            findPhase.AddAssociatedAsset("TrafficLightController", siteAsset.Uid);
            assets.Add(findPhase);
            sendAssets.Add(phaseExternalId, response.SiteId);
        }
    }
}
