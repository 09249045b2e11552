/*
 * Builds signal group assets from the signal group record of a SCATS site graphics response. The
 * owning traffic light controller must already be in the status map. Each group whose external id
 * is neither in the status map nor in sendAssets becomes a new asset, linked to the controller and
 * marked Visible. Its id is then recorded in sendAssets so later responses skip it.
 */
using System.Collections.Generic;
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
  public class TrafficLightControllerAgent : AssetAgentBase
  {
    public TrafficLightControllerAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config,  IAssetCache assetCache) : base(messageBroker, statusMap, config, assetCache)
    {
    }

    protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
    {
      var assets = new List<Asset>();

      if (!response.Data.ContainsKey(SiteGraphicsRecordType.SignalGroup))
        return assets;

      // The record stored under the SignalGroup key is cast directly, so any other record type
      // there throws InvalidCastException.
      var signalGroupRecord = (SiteGraphicsSignalGroupRecord)response.Data[SiteGraphicsRecordType.SignalGroup];

      if (signalGroupRecord.SignalGroups.IsNullOrEmpty())
        return assets;

      var externalId = ScatsUtils.GetSiteExternalId(response.SiteId);
      // When the controller is missing, the NotNull check's message names the external id that was
      // looked up.
      var siteAsset = statusMap.Asset.Get(new AssetExternalKey(externalId,
        config.OmniaSystemUid, AssetType.TrafficLightController)).NotNull(() => "Signal groups cannot be sent to AssetManager: site not found for ExternalId=" + externalId);

      foreach (var signalGroup in signalGroupRecord.SignalGroups)
      {
        CheckSignalGroup(signalGroup, response, siteAsset, sendAssets, assets);
      }

      return assets;
    }

    void CheckSignalGroup(SignalGroupDetails signalGroup, SiteGraphicsResponse siteGraphicsResponse, Asset siteAsset, Dictionary<string, int> sendAssets, List<Asset> assets)
    {
      // Tram-direction groups get a Tram external id; every other direction gets a Primary one.
      var externalId = ScatsUtils.GetSignalGroupExternalId(signalGroup.Type == SignalGroupDirectionType.Tram ? SignalGroupType.Tram : SignalGroupType.Primary,
        siteGraphicsResponse.SiteId, signalGroup.SignalGroupNumber);

      // Existing or already queued groups are skipped, so a resent response queues no duplicates.
      if (sendAssets.ContainsKey(externalId) || statusMap.Asset.Get(new AssetExternalKey(externalId, config.OmniaSystemUid, AssetType.SignalGroup)) != null)
        return;


      var asset = new Asset()
      {
        ExternalId = externalId,
        Uid = "",
        Code = "",
        Description = "",
        SystemUid = config.OmniaSystemUid,
        Category = AssetCategoryType.Scats,
        Type = AssetType.SignalGroup,
        LastUpdate = Clock.Now,
        Parameters = new List<AssetParameter>() { new AssetParameter("Visible", true) }
      };
      asset.AddAssociatedAsset("TrafficLightController", siteAsset.Uid);
      assets.Add(asset);

      // Marks the id as queued; Add would throw if the same id were added twice in one pass.
      sendAssets.Add(externalId, siteGraphicsResponse.SiteId);
    }
  }
}
