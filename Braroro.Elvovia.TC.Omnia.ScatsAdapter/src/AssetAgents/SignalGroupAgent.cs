/*
 * Turns the signal group record of a site-graphics response into new signal group assets for one
 * traffic light controller. GetAssets loads the cached signal groups linked to the controller into
 * omniaAssets and sorts the reported groups by number. It skips repeated numbers and passes each
 * distinct group to CheckSignalGroup. That method gives the group the next pedestrian or vehicular
 * index and builds the external id from the type, site and index. A cached asset counts as a match
 * only when both its external id and its ProgressId parameter agree. Unmatched groups not yet in
 * sendAssets become new assets, and a failure in one group is logged without stopping the rest.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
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
    /// Listen to configured endpoint, process signalgroup messages.
    /// </summary>
    public class SignalGroupAgent : AssetAgentBase
    {
        /// <summary>
        /// Per-type counters for the current response, giving each group its 1-based index within
        /// its type; they are reset before each loop.
        /// </summary>
        private int _nVeh, _nPed;

        public SignalGroupAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config, IAssetCache assetCache) : base(messageBroker, statusMap, config, assetCache)
        {
        }

        protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
        {
            var res = new List<Asset>();
            if (!response.Data.ContainsKey(SiteGraphicsRecordType.SignalGroup))
            {
                return res;
            }

            var signalGroup = (SiteGraphicsSignalGroupRecord)response.Data[SiteGraphicsRecordType.SignalGroup];
            if (signalGroup.SignalGroups.IsNullOrEmpty())
            {
                return res;
            }

            var siteExternalId = ScatsUtils.GetSiteExternalId(response.SiteId);
            var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.OmniaSystemUid, AssetType.TrafficLightController));
            if (siteAsset == null)
            {
                return res;
            }
            omniaAssets = assetCache.GetByType(AssetType.SignalGroup).Where(d => d.AssociatedAssets.ContainsKey("TrafficLightController") && d.AssociatedAssets["TrafficLightController"].Contains(siteAsset.Uid)).ToList();

            _nVeh = _nPed = 0;
            // Because last starts at 0, a group numbered 0 is never checked.
            int last = 0;
            // Sorting makes duplicate numbers adjacent, so comparing with last keeps one of each,
            // e.g. numbers 3, 1, 3 become 1, 3, 3 and group 3 is checked once.
            foreach (var sg in signalGroup.SignalGroups.OrderBy(x => x.SignalGroupNumber).ToList())
            {
                if (sg.SignalGroupNumber != last)
                {
                    CheckSignalGroup(sg, response, siteAsset, sendAssets, res);
                    last = sg.SignalGroupNumber;
                }
            }
            return res;
        }

        private void CheckSignalGroup(SignalGroupDetails signalGroup, SiteGraphicsResponse siteGraphicsResponse, Asset siteAsset, Dictionary<string, int> sendAssets, List<Asset> assets)
        {
            try
            {
                int pn;
                SignalGroupType type;
                if (signalGroup.Type == SignalGroupDirectionType.Pedestrian)
                {
                    // Indices follow ascending group number, e.g. groups 1 (vehicle), 2
                    // (pedestrian), 4 (vehicle) get vehicular 1, pedestrian 1, vehicular 2.
                    pn = ++_nPed;
                    type = SignalGroupType.Pedestrian;
                }
                else
                {
                    pn = ++_nVeh;
                    type = SignalGroupType.Vehicular;
                }

                var signalGroupExternalId = ScatsUtils.GetSignalGroupExternalId(type, siteGraphicsResponse.SiteId, pn);

                Asset findSignalGroup = null;
                foreach (var d in omniaAssets)
                {
                    // A blank ProgressId leaves pidInt null, so that asset can never match; a
                    // non-numeric one makes int.Parse throw, which abandons this group in the
                    // catch below.
                    var pid = d.GetParameter("ProgressId").ToString();
                    int? pidInt = null;
                    if (!string.IsNullOrWhiteSpace(pid))
                    {
                        pidInt = int.Parse(pid);
                    }
                    // An asset with the right external id but a different ProgressId is not a
                    // match, so a new asset may be built for the same external id.
                    if (d.ExternalId == signalGroupExternalId && pidInt == signalGroup.SignalGroupNumber)
                    {
                        findSignalGroup = d;
                        break;
                    }
                }

                if (findSignalGroup != null)
                {
                    omniaAssets.Remove(findSignalGroup);
                    // no changes, skip
                    return;
                }
                // The same external id may already have been created earlier in this response or
                // in a previous one.
                if (sendAssets.ContainsKey(signalGroupExternalId))
                {
                    return;
                }

                // new signalGroup
                findSignalGroup = new Asset
                {
                    Id = siteAsset.Id * 100 + signalGroup.SignalGroupNumber,
                    ExternalId = signalGroupExternalId,
                    Uid = "",
                    Code = "",
                    Description = "",
                    SystemUid = config.OmniaSystemUid,
                    Category = AssetCategoryType.Device,
                    Type = AssetType.SignalGroup,
                    LastUpdate = Clock.Now,
                    DeviceType = type.ToString(),
                    Parameters = new List<AssetParameter> {new AssetParameter("ProgressId", signalGroup.SignalGroupNumber)}
                };
                // The Id set above is the controller Id times 100 plus the group number, e.g. 12
                // and 5 give 1205.
                findSignalGroup.AddAssociatedAsset("TrafficLightController", siteAsset.Uid);
                assets.Add(findSignalGroup);
                sendAssets.Add(signalGroupExternalId, siteGraphicsResponse.SiteId);
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so GetAssets goes on to the next group; the type
                // counter has already been advanced for this one.
                Logger.Error("errore processing data", ex);
            }
        }
    }
}
