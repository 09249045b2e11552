/*
 * Turns the detector record of a SCATS site graphics response into asset changes for one traffic
 * light controller. The controller is read from the status map, and the cached Omnia detectors
 * linked to it are loaded into omniaAssets. Each distinct detector number is then walked: a
 * missing station is queued, and CheckDetector either links a known detector to its station
 * (collected in updAssets) or queues a new detector. sendAssets, owned by the caller, keeps an
 * external id from being queued twice. For a new detector whose station is not yet known, the
 * detector row in the Omnia SQL database is pointed at the computed station.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
  public class TrafficDetectorAgent : AssetAgentBase
  {
    public TrafficDetectorAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config, IAssetCache assetCache) : base(messageBroker, statusMap, config, assetCache)
    {
    }

    protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
    {
      List<Asset> newAssets = new List<Asset>();
      // Reset on every call so updAssets only holds detectors relinked during this pass.
      updAssets = new List<Asset>();
      // Local so the local functions below can share one lazily opened connection; it stays null
      // unless a station fix is needed.
      SqlConnection dbOmnia;
      if (response.Data.TryGetValue(SiteGraphicsRecordType.Detector, out SiteGraphicsRecord record) &&
           record is SiteGraphicsDetectorRecord detectorRecord &&
           !detectorRecord.Detectors.IsNullOrEmpty())
      {
        // Without the controller there is nothing to associate detectors with, so the response
        // yields no assets.
        Asset trafficLightControllerAsset = GetTrafficLightControllerAsset();
        if (trafficLightControllerAsset == null)
          return newAssets;

        // CheckDetector removes each match from this list, so after the loop it holds only cached
        // detectors this response did not mention.
        omniaAssets = GetOmniaDetectors(trafficLightControllerAsset);

        dbOmnia = null;

        try
        {
          // Duplicate entries with the same detector number are reduced to the first one.
          foreach (var detector in detectorRecord.Detectors.GroupBy(d => d.DetectorNumber).Select(g => g.First()))
          {
            // Check the measurement station to associate
            string stationExternalId = $"{response.SiteId}-{detector.ArmNumber}-{detector.DetectorPosition}";
            // Packs the three parts into one number; for example site 12, arm 3, position 4 gives
            // 120304 and external id "12-3-4". The parts stay apart only while arm and position
            // are below 100.
            int stationId = response.SiteId * 10000 + detector.ArmNumber * 100 + detector.DetectorPosition;
            Asset stationAsset = GetAsset(stationExternalId);
            // The last test stops a second detector on the same arm and position from queuing the
            // same station again in this pass.
            if (stationAsset == null && config.SyncMeasStations && !newAssets.Any(a => a.ExternalId == stationExternalId && a.Type == AssetType.TrafficMeasurementStation))
              newAssets.Add(CreateStationAsset(stationExternalId, stationId));
            
            // CheckDetector runs first for its side effects. With no station asset it returns true
            // only when it has just queued a new detector, so the database fix runs only for
            // those, and not during the first alignment.
            if (CheckDetector(detector.DetectorNumber, stationAsset, trafficLightControllerAsset) && stationAsset == null && !ScatsAdapter.FirstAlign)
                 FixMeasurementStationId(response.SiteId, detector.DetectorNumber, stationId, stationExternalId);
          }
          return newAssets;
        }
        finally
        {
          dbOmnia?.Close(); dbOmnia?.Dispose();
        }
      }
      return newAssets;

      #region Private

      Asset GetTrafficLightControllerAsset()
      {
        return statusMap.Asset
         .Get(new AssetExternalKey(ScatsUtils.GetSiteExternalId(response.SiteId),
                config.OmniaSystemUid, AssetType.TrafficLightController));
      }

      Asset GetAsset(string externalId)
      {
        return statusMap.Asset.Get(new AssetExternalKey(externalId,
          config.OmniaSystemUid, AssetType.TrafficMeasurementStation));
      }
      
      // Keeps detectors of the configured Omnia system that are associated with this controller's
      // Uid.
      List<Asset> GetOmniaDetectors(Asset tlc)
      {
        return assetCache.GetByType(AssetType.TrafficDetector).Where(
                   d => d.SystemUid == config.OmniaSystemUid && d.IsAssociated("TrafficLightController", tlc.Uid)).ToList();
      }
     
      // The numeric id comes from the arm and position packing above; Uid is left empty.
      Asset CreateStationAsset(string externalId, int id)
      {
        return new Asset()
        {
          Id = id,
          ExternalId = externalId,
          Uid = "",
          Code = "",
          Description = "",
          SystemUid = config.OmniaSystemUid,
          Category = AssetCategoryType.Scats,
          Type = AssetType.TrafficMeasurementStation,
          LastUpdate = Clock.Now
        };
      }

      bool CheckDetector(int detNumber, Asset stationAsset, Asset siteAsset)
      {
        // Built from the SCATS site number, as the detector diagnostics look detectors up.
        var externalId = ScatsUtils.GetDetectorExternalId(response.SiteId, detNumber);
        var detectorAsset = omniaAssets.FirstOrDefault(a => a.ExternalId == externalId);
        if (detectorAsset != null)// Associate an existing detector
        {
          omniaAssets.Remove(detectorAsset);
          // A known detector is only updated when station sync is on, its station exists and the
          // link is not already there; otherwise nothing is queued and false is returned.
          if (stationAsset != null && config.SyncMeasStations && !detectorAsset.IsAssociated("TrafficMeasurementStation", stationAsset.Uid))
          {
            detectorAsset.SetAssociatedAssets("TrafficMeasurementStation", new[] {stationAsset.Uid});
            updAssets.Add(detectorAsset);
            return true;
          }
          return false;
        }
        else // New detector -> Send to asset manager
        {
          // An id already in sendAssets was queued by an earlier pass, so it is skipped and false
          // is returned.
          if (!sendAssets.ContainsKey(externalId))
          {
            var newDetectorAsset = new Asset()
            {
              ExternalId = externalId,
              Uid = "",
              Code = "",
              Description = "",
              SystemUid = config.OmniaSystemUid,
              Category = AssetCategoryType.Scats,
              Type = AssetType.TrafficDetector,
              LastUpdate = Clock.Now,
              DeviceType = "counting",
              Parameters = new List<AssetParameter>(1) {
                new AssetParameter("ProgressId", detNumber)
              }
            };
            // The station link is added only when the station asset already exists, since a
            // station queued in this pass has no Uid yet.
            newDetectorAsset.AddAssociatedAsset("TrafficLightController", siteAsset.Uid);
            if (stationAsset != null && config.SyncMeasStations)
              newDetectorAsset.AddAssociatedAsset(AssetType.TrafficMeasurementStation.ToString(), stationAsset.Uid);
            sendAssets.Add(externalId, siteAsset.Id);
            newAssets.Add(newDetectorAsset);
            return true;
          }
          return false;
        }
      }

      // Any exception is logged and swallowed, so one failing detector does not stop the loop; an
      // open connection is reused for later detectors.
      void FixMeasurementStationId(int controller, int progress, int station, string stationExtId)
      {
        try
        {
          if (dbOmnia == null)
          {
            dbOmnia = CreateConnection();
          }

          // Only an existing, undeleted detector row whose station differs from the computed one
          // is changed.
          if (CheckUserStation(out int detector, out int subSystem, controller, progress, station))
          {
            CreateStation(subSystem, station, stationExtId);
            UpdateDetectorWithStation(detector, station);
          }
        }
        catch (Exception ex)
        {
          Logger.Error("Fixing Measurement Station", ex);
        }
      }
      #endregion

      bool CheckUserStation(out int detector, out int subSystem, int controller, int progress, int station)
      {
        using (var cmd = new SqlCommand("SELECT DetectorID, MeasurementStationID, SubSystemID FROM Detectors WHERE ControllerID=@controller AND progressID=@progress AND deleted=0", dbOmnia))
        {
          cmd.Parameters.AddWithValue("@controller", controller);
          cmd.Parameters.AddWithValue("@progress", progress);
          using (var rd = cmd.ExecuteReader())
          {
            if (rd.Read())
            {
              // A NULL station reads as 0, so such a row always counts as needing the fix.
              int oldMeasId = rd.IsDBNull(1) ? 0 : rd.GetInt32(1);
              detector = rd.GetInt32(0);
              subSystem = rd.GetInt32(2);
              // Only the first matching row is read.
              return oldMeasId != station;
            }
          }
        }
        // No matching row: the outputs are zeroed and nothing is changed.
        detector = 0; subSystem = 0;
        return false;
      }

      void CreateStation(int subSystem, int station, string stationExtId)
      {
        // The NOT EXISTS guard makes repeated calls for the same station insert it once; the
        // external id fills both ExternalCode and ExternalID.
        using (var cmd = new SqlCommand(@"IF NOT EXISTS (SELECT 1 FROM MeasurementStations WHERE MeasurementStationID = @station)
							INSERT INTO MeasurementStations (MeasurementStationID, ExternalCode, ExternalID, SubSystemID, LastUpdate)
							VALUES(@station, @stationExtId, @stationExtId, @subSystem, GetDate())", dbOmnia))
        {
          cmd.Parameters.AddWithValue("@station", station);
          cmd.Parameters.AddWithValue("@stationExtId", (object)stationExtId ?? DBNull.Value);
          cmd.Parameters.AddWithValue("@subSystem", subSystem);
          cmd.ExecuteNonQuery();
        }
      }

      void UpdateDetectorWithStation(int detector, int station)
      {
        using (var cmd = new SqlCommand("UPDATE Detectors set MeasurementStationID=@station, LastUpdate=GetDate() where DetectorID=@detector", dbOmnia))
        {
          cmd.Parameters.AddWithValue("@station", station);
          cmd.Parameters.AddWithValue("@detector", detector);
          cmd.ExecuteNonQuery();
        }
      }

      // Static, so it captures nothing; the connection is opened here and closed by the finally
      // block in GetAssets.
      static SqlConnection CreateConnection()
      {
        var dbOmnia = new SqlConnection(ScatsAdapter.OmniaDataSource);
        dbOmnia.Open();
        return dbOmnia;
      }
    }
  }
}
