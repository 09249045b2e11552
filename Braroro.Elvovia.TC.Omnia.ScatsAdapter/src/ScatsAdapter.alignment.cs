/*
 * Keeps the asset register and the OMNIA database in step with the SCATS sites. ReadSites stores
 * each site from a site list in the shared site memory under _lockStatusMemory. It also writes a
 * CSV snapshot and, when configured, asks for controller details and graphics and sends delete
 * requests for assets whose site is no longer listed. UpdateOmniaTlc later takes the sites that
 * are ready and not yet aligned and sends Add or Update requests to the asset manager topic.
 * AlignCyclePlans requests each region's _sys.lx file and waits while ProcessFile merges the file
 * replies into the FileResponse singleton; ReadSysLx then parses it and SaveCyclePlans writes
 * cycle plans into PL_controllerPlans on a connection opened lazily per file.
 */
#region Imports

using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Rest.OAuth2;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;

#endregion

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public partial class ScatsAdapter
    {

        /// <summary>
        /// Aligns the asset register with the site memory in one pass, and any exception is logged
        /// and ends the pass. LoadSitesForAlignment marks sites aligned as it returns them. So
        /// sites whose requests were not sent because of an exception are not returned again until
        /// FullDataAlignmentDone is cleared.
        /// </summary>
        private void UpdateOmniaTlc()
        {
            Logger.Info("Omnia TLC update procedure start...");

            try
            {
                //Get scats site 
                List<(int, SiteStatusMemory)> siteToAlign = LoadSitesForAlignment();
                if (siteToAlign.IsNullOrEmpty())
                {
                    Logger.Info("No TLC are ready for Asset alignment, wait next cycle");
                    return;
                }

                Logger.Info($"{siteToAlign.Count} ready for Asset alignment");

                //Get all scats asset
                var scatsAssets = statusMap.Asset.GetAll(AssetType.TrafficLightController).Where(x => x.SystemUid.ToLower() == config.OmniaSystemUid).ToDictionary(x => x.Code, x => x);

                // The lookup built above keys this system's TLC assets by Code. ToDictionary
                // throws if two of them share a Code, and the catch then ends the pass with
                // nothing sent.
                List<Asset> newScatsAssets = new List<Asset>();
                List<Asset> updateScatsAssets = new List<Asset>();


                foreach ((int siteId, SiteStatusMemory siteStatus) in siteToAlign)
                {
                    // A site matches an asset whose Code is the site number as text (site 305
                    // matches "305"). With no match a new asset is built. Otherwise the existing
                    // asset object is changed in place and queued for Update.
                    if (!scatsAssets.TryGetValue(siteId.ToString(), out var asset))
                    {
                        var newAsset = GetNew(siteStatus, siteId);
                        newScatsAssets.Add(newAsset);
                        FileLogger.Write($"Add TLC {siteId} with type {newAsset.DeviceType}", "ASSET_MANAGER");
                    }
                    else
                    {
                        Update(siteStatus, asset);
                        updateScatsAssets.Add(asset);
                        FileLogger.Write($"Update TLC {siteId} with type {asset.DeviceType}", "ASSET_MANAGER");
                    }
                }

                // New and updated assets go out as separate request kinds, new ones first.
                if (newScatsAssets.Any())
                    SendNewAssets(newScatsAssets);

                if (updateScatsAssets.Any())
                    SendUpdatedAssets(updateScatsAssets);

                Logger.Info("Omnia TLC update procedure end");
            }
            catch (Exception e)
            {
                Logger.Error("Omnia TLC update procedur error found " + e.Message, e);
            }

            // Builds an asset with an empty Uid, the site number as Code and the external id from
            // ScatsUtils.GetSiteExternalId. Null descriptions become empty strings, and
            // SITE_GRAPHICS is added only when graphics were received.
            Asset GetNew(SiteStatusMemory scatsAsset, int siteId)
            {
                var newAsset = new Asset()
                {
                    Uid = "",
                    Code = siteId.ToString(),
                    DeviceType = scatsAsset.TlcType.GetTlcTypeName(),
                    Description = scatsAsset.TlcDescription ?? "",
                    ExternalId = ScatsUtils.GetSiteExternalId(siteId),
                    SystemUid = config.OmniaSystemUid,
                    Category = AssetCategoryType.DeviceController,
                    Type = AssetType.TrafficLightController,
                    LastUpdate = Clock.Now,

                };

                newAsset.AddOrUpdateParameters(
                    ("IntersectionDescription", scatsAsset.IntersectionDescription ?? ""),
                    ("SCATS_SUB_SYSTEM", scatsAsset.SubSystemNumber),
                    ("SCATS_REGION", scatsAsset.Region)
                );

                if (scatsAsset.SiteGraphics != null)
                    newAsset.AddOrUpdateParameter("SITE_GRAPHICS", scatsAsset.SiteGraphics);

                return newAsset;
            }

            // Overwrites the description, device type and the three SCATS parameters on the
            // existing asset. Unlike GetNew, a site with no graphics has its SITE_GRAPHICS
            // parameter removed, so an earlier value does not remain.
            void Update(SiteStatusMemory asset, Asset smAsset)
            {
                smAsset.Description = asset.TlcDescription ?? "";
                smAsset.DeviceType = asset.TlcType.GetTlcTypeName();
                smAsset.LastUpdate = Clock.Now;

                smAsset.AddOrUpdateParameters(
                    ("IntersectionDescription", asset.IntersectionDescription ?? ""),
                    ("SCATS_SUB_SYSTEM", asset.SubSystemNumber),
                    ("SCATS_REGION", asset.Region)
                );

                if (asset.SiteGraphics != null)
                    smAsset.AddOrUpdateParameter("SITE_GRAPHICS", asset.SiteGraphics);
                else
                    smAsset.RemoveParameter("SITE_GRAPHICS");
            }

            // Each Batch(20) group goes out as its own Add request with a fresh Uid. The log lists
            // ExternalId because new assets still carry an empty Uid.
            void SendNewAssets(List<Asset> newAssets)
            {
                Logger.Info($"Found {newAssets.Count} TLCs to ADD externalIds {string.Join(",", newAssets.Select(a => a.ExternalId))}");

                foreach (var assets in newAssets.Batch(20))
                {

                    messageBroker.Send(
                        config.MessageBrokerTopicSendToAssetManager,
                        new Request()
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.Add,
                            Content = new AssetCollection(assets)
                        }
                    );
                }
            }

            // Uses the same batching as SendNewAssets but with RequestType.Update. Here the log
            // lists Uid, which existing assets carry.
            void SendUpdatedAssets(List<Asset> updatedAssets)
            {
                Logger.Info($"Found {updatedAssets.Count} TLCs to UPDATE {string.Join(",", updatedAssets.Select(a => a.Uid))}");

                foreach (var assets in updatedAssets.Batch(20))
                {

                    messageBroker.Send(
                        config.MessageBrokerTopicSendToAssetManager,
                        new Request()
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.Update,
                            Content = new AssetCollection(assets)
                        }
                    );
                }
            }



        }

        /// <summary>
        /// The sites that have every piece of data for the asset register and were not aligned since
        /// the last ResetSites; they are marked aligned.
        /// </summary>
        private List<(int, SiteStatusMemory)> LoadSitesForAlignment()
        {
            lock (_lockStatusMemory)
            {
                // ToList snapshots the matches inside the lock. Marking them right after, still
                // under the lock, keeps a concurrent call from picking the same sites.
                var sites = _dictSites.Where(s => s.Value.IsReadyForDataAlignment && !s.Value.FullDataAlignmentDone)
                    .Select(s => (s.Key, s.Value)).ToList();
                sites.ForEach(s => s.Value.FullDataAlignmentDone = true);
                return sites;
            }
        }

        /// <summary>
        /// Maps each SCATS site to the ControllerID of its controller in the OMNIA database, found by
        /// the site's external id ("site-&lt;number&gt;", as the controller assets carry it). On
        /// failure the map stays as it was and the failure is logged.
        /// </summary>
        private void FillContrCodes()
        {
            try
            {
                var codes = new Dictionary<int, int>();
                using (var cmd = new SqlCommand("SELECT ControllerID, ExternalID FROM Controllers WHERE Deleted = 0 AND ExternalID LIKE @siteExternalIds", _dbOmniaConnection))
                {
                    cmd.Parameters.AddWithValue("@siteExternalIds", "site-%");
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // Only ExternalIDs whose remainder after removing "site-" parses as an
                            // integer are kept ("site-1042" gives 1042). If two rows give the same
                            // number, the later row's ControllerID wins.
                            if (int.TryParse(rd.GetString(1).Replace("site-", ""), out int site))
                                codes[site] = rd.GetInt32(0);
                        }
                    }
                }
                _dictTlcCodes = codes;
            }
            catch (Exception e)
            {
                Logger.Error($"Controller codes db exception: {e.Message}");
            }
        }

        /// <summary>
        /// Handles one file reply: MergeFrom folds it into the FileResponse singleton using the
        /// configured protocol version. A nonzero ErrorCode resets the singleton; otherwise any
        /// Reply it prepared is sent back to SCATS. AlignCyclePlans polls IsReading on this same
        /// instance while these replies arrive.
        /// </summary>
        private void ProcessFile(byte[] message)
        {
            FileResponse.Instance.MergeFrom(message, config.SCATSProtocol.Version);
            if (FileResponse.Instance.ErrorCode != 0)
            {
                Logger.Warn("File response, Windows error " + FileResponse.Instance.ErrorCode);
                FileResponse.Instance.Reset(null);
            }
            else
            {
                if (FileResponse.Instance.Reply != null)
                    SendScatsRequest(FileResponse.Instance.Reply);
            }
        }

        /// <summary>
        /// Applies a site list in which each record holds site, subsystem, intersection description
        /// and comms value. Any exception is logged as a warning and ends the call. So if the
        /// record loop fails, no delete requests are sent.
        /// </summary>
        private void ReadSites(List<string[]> tablerecs)
        {
            try
            {
                if (tablerecs.IsNullOrEmpty())
                    return;
                //Get all scats asset
                var assetManagerAssets = statusMap.Asset.GetAll(AssetType.TrafficLightController).Where(x => x.SystemUid.ToLower() == config.OmniaSystemUid).ToList();



                // Holds every accepted site number; the deletion step below compares the
                // register's assets against it.
                var receivedSiteIds = new HashSet<int>();

                // Log present assets
                LogAssets("NEW DATA");

                // Opening a StreamWriter on a path overwrites the file, so the snapshot is
                // recreated on each call with one CSV line per accepted site.
                using (StreamWriter writer = new StreamWriter(LogPath + "ScatsSites.log"))
                {
                    writer.WriteLine("SCATS sites at " + DateTime.Now.ToString("s"));
                    writer.WriteLine("Site,Subsystem,IntersectionDescription,TlcDescription,Comms");
                    var previousSiteId = 0;
                    foreach (var assetScatsInfo in tablerecs)
                    {
                        if (assetScatsInfo.Length < 4)
                        {
                            Logger.Warn("Site list, incomplete record");
                            continue;
                        }

                        if (!int.TryParse(assetScatsInfo[0], out var siteId))
                        {
                            Logger.Warn("site \"" + assetScatsInfo[0] + "\" not valid");
                            continue;
                        }
                        // Only a record that repeats the site just before it is skipped: sites
                        // 5,5,7,5 yield 5,7,5. Because previousSiteId starts at 0, a first record
                        // for site 0 is also skipped.
                        if (siteId == previousSiteId)
                            continue;
                        previousSiteId = siteId;
                        string subsystem = assetScatsInfo[1];
                        string intersectionDescriptionString = assetScatsInfo[2];
                        string commsStr = assetScatsInfo[3];
                        // TlcDescription is always written as empty here, both into the site
                        // memory and into the CSV line.
                        string tlcDescriptionString = "";
                        receivedSiteIds.Add(siteId);
                        SiteStatusMemory siteStatus = GetSiteStatusMemory(siteId);
                        siteStatus.IntersectionDescription = intersectionDescriptionString;
                        siteStatus.TlcDescription = tlcDescriptionString;
                        // Comms 0 sets Nocoms and any other integer clears it. A non-numeric value
                        // leaves the previous state.
                        if (int.TryParse(commsStr, out int v))
                        {
                            if (v == 0)
                                siteStatus.Nocoms = true;
                            else
                                siteStatus.Nocoms = false;
                        }
                        siteStatus.HasReceivedSiteData = true;
                        // The entry is stored under _lockStatusMemory, the same lock
                        // LoadSitesForAlignment takes.
                        lock (_lockStatusMemory)
                            _dictSites[siteId] = siteStatus;

                        // With alignment enabled each accepted site triggers two requests, so a
                        // list of N sites sends 2N requests here.
                        if (config.EnableAssetAlignment)
                        {
                            // Ask for controller details and site graphics
                            SendControllerDetailsRequest(siteId);
                            SendSiteGraphicsRequest(siteId);
                        }
                        writer.WriteLine($"{siteId},{subsystem},\"{intersectionDescriptionString}\",\"{tlcDescriptionString}\",{commsStr}"
                        );
                    }
                    writer.Close();
                }

                List<Asset> deletedAssets = new List<Asset>();
                // An asset is deleted when the number in its ExternalId, after removing "site-",
                // is not among the received sites. A non-numeric ExternalId makes int.Parse throw,
                // and the catch then stops the deletion step. Deletions go in Batch(20) groups,
                // one Delete request each.
                if (config.DeleteAnagraphic)
                {
                    foreach (Asset asset in assetManagerAssets)
                    {
                        if (!receivedSiteIds.Contains(int.Parse(asset.ExternalId.Replace("site-", ""))))
                        {
                            deletedAssets.Add(asset);
                        }
                    }

                    Logger.Info($"Delete assets {deletedAssets.Count} TLCs {string.Join(",", deletedAssets.Select(a => a.Uid))}");
                    LogAssets("DEL", deletedAssets);
                    foreach (var assets in deletedAssets.Batch(20))
                    {
                        Request request = new Request
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.Delete,
                            Content = new AssetCollection { Items = assets.ToList() }
                        };

                        messageBroker.Send(
                            config.MessageBrokerTopicSendToAssetManager,
                            request
                        );
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("read sites data failed", e);
            }
        }

        /// <summary>
        /// For each region path, requests &lt;path&gt;_sys.lx and polls
        /// FileResponse.Instance.IsReading once a second for up to 120 attempts, about two minutes.
        /// If the read is still in progress at the timeout, the file is not parsed. Each region has
        /// its own try, so one failure does not stop the next region.
        /// </summary>
        private void AlignCyclePlans()
        {
            foreach (string sysPath in _dictRegions.Values)
            {
                try
                {
                    // First retrieve SCATS datafile
                    FileRequest fileReq = new FileRequest();
                    fileReq.FileName = sysPath + "_sys.lx";
                    fileReq.FileType = FileType.LOG;
                    SendScatsRequest(fileReq);
                    int attempt = 0;
                    while (FileResponse.Instance.IsReading)
                    {
                        if (attempt >= 120)
                        {
                            Logger.Warn("Timeout reading file " + fileReq.FileName);
                            break;
                        }
                        Thread.Sleep(1000);
                        attempt++;
                    }


                    if (!FileResponse.Instance.IsReading)
                    {
                        // Read cycle lengths from the retrieved file
                        ReadSysLx(fileReq.FileName);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    // A file left partway leaves its connection set: it is closed here, as at
                    // the end of a file.
                    _dbOmniaConnection?.Dispose();
                    _dbOmniaConnection = null;
                }
            }
        }

        // Read Scats <sys>.lx file, search for cycle lengths associated to any site and write them on DB
        private void ReadSysLx(string filename)
        {
            // Lines are read as keyed parameters: an INT line sets the current site, an S# line
            // ties that site to a subsystem, an SS line selects a subsystem, and an FCL line gives
            // that subsystem's comma-separated cycle lengths. For example, INT 12 then S# 3 put
            // site 12 in subsystem 3. A later SS of 3 followed by FCL 60,90 writes two plans for
            // site 12.
            using (StreamReader sr = new StreamReader(LogPath + filename))
            {
                Dictionary<int, List<int>> dictSubsystem = new Dictionary<int, List<int>>();
                string line;
                int site = 0;
                int subsystem = 0;
                string fcl = "";
                int lineNum = 1;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!ScatsUtils.ReadParamInt(line, "INT", ref site))
                    {
                        if (ScatsUtils.ReadParamInt(line, "S#", ref subsystem))
                        {
                            // A mapping needs both values positive. After it both are reset to 0,
                            // so each S# line must follow its own INT line.
                            if (subsystem > 0 && site > 0)
                            {
                                if (!dictSubsystem.ContainsKey(subsystem))
                                    dictSubsystem.Add(subsystem, new List<int>());

                                dictSubsystem[subsystem].Add(site);
                                site = 0;
                                subsystem = 0;
                            }
                            else
                                Logger.Warn($"File {filename} at line {lineNum} contains invalid subsystem {subsystem} site {site}");
                        }
                        else if (!ScatsUtils.ReadParamInt(line, "SS", ref subsystem))
                        {
                            // This branch is reached only by lines carrying none of INT, S# or SS.
                            // An FCL line is used only when the current subsystem already has
                            // sites.
                            if (ScatsUtils.ReadParamText(line, "FCL", ref fcl))
                            {
                                string[] subst = fcl.Split(',');
                                if (subst.Length > 0 && subsystem > 0 && dictSubsystem.ContainsKey(subsystem))
                                {
                                    // A length that fails to parse stays 0 and is saved as a cycle
                                    // length of 0.
                                    int[] lengths = new int[subst.Length];
                                    for (int i = 0; (i < subst.Length); i++)
                                        int.TryParse(subst[i], out lengths[i]);

                                    // The connection is opened only at the first FCL line that has
                                    // sites to write. The controller map is filled on it at that
                                    // point, once per file.
                                    if (_dbOmniaConnection == null)
                                    {
                                        _dbOmniaConnection = new SqlConnection(OmniaDataSource);
                                        _dbOmniaConnection.Open();
                                        FillContrCodes();
                                    }

                                    foreach (int tlcId in dictSubsystem[subsystem])
                                    {
                                        if (!_dictTlcCodes.TryGetValue(tlcId, out int idContr))
                                            idContr = tlcId;       // If not in mapping list, site and controller codes are assumed to be the same

                                        SaveCyclePlans(idContr, lengths);
                                    }
                                }
                                else
                                    Logger.Warn($"File {filename} at line {lineNum} contains invalid subystem {subsystem} cycle lengths ({fcl})");
                            }
                        }
                    }
                    lineNum++;
                }
                sr.Close();
                // Closes the connection opened for this file. A file with no usable FCL line never
                // opens one.
                if (_dbOmniaConnection != null)
                {
                    _dbOmniaConnection.Close();
                    _dbOmniaConnection.Dispose();
                    _dbOmniaConnection = null;
                }
            }
        }

        // Update if already existing, add if not existing
        private void SaveCyclePlans(int idContr, int[] planLengths)
        {
            // Each length becomes one plan: index i gives plan number i+1 for the name and
            // description, and ProgressID i+21 in the table. For lengths [60, 120] this writes
            // "Plan  1 -  60 s" with ProgressID 21 and "Plan  2 - 120 s" with ProgressID 22.
            for (int i = 0; (i < planLengths.Length); i++)
            {
                int progressID = i + 1;
                int cycleLength = planLengths[i];
                // The existence check, the update and the insert all use this type value, so
                // together with ControllerID and ProgressID it identifies the plan row.
                int typeCycle = 10010;
                string cycleName = "Plan " + progressID.ToString().PadLeft(2) + " - " + cycleLength.ToString().PadLeft(3) + " s";
                string cycleDescription = $"Cycle plan {progressID}";
                progressID += 20;
                // Updates a matching row and clears its Deleted flag, or else inserts a new row.
                // The new ControllerPlanID is the table's current maximum plus 1, or 1 on an empty
                // table.
                string sql = @"
if exists (select ControllerPlanID from PL_controllerPlans
	where ControllerID = @idContr and ProgressID = @progressID and ControllerPlanTypeID = @typeCycle)

update PL_controllerPlans set Name = @cycleName, Description = @cycleDescription, CycleLength = @cycleLength,
	Deleted = 0, LastUpdate = getdate(), Username = 'ScatsAdapter'
	where ControllerID = @idContr and ProgressID = @progressID and ControllerPlanTypeID = @typeCycle

else
	insert into PL_controllerPlans(ControllerPlanID, ControllerID, ProgressID, 
		ControllerPlanTypeID, Name, Description,
		CycleLength, CreationTime, Username)
		select isnull(max(ControllerPlanID),0)+1, @idContr, @progressID,
		@typeCycle, @cycleName, @cycleDescription,
		@cycleLength, getdate(), 'ScatsAdapter' from PL_controllerPlans
";
                // Each plan has its own try, so a failed statement is logged with its 1-based plan
                // number and the remaining plans are still written.
                try
                {
                    using (SqlCommand command = new SqlCommand(sql, _dbOmniaConnection))
                    {
                        command.Parameters.AddWithValue("@idContr", idContr);
                        command.Parameters.AddWithValue("@progressID", progressID);
                        command.Parameters.AddWithValue("@typeCycle", typeCycle);
                        command.Parameters.AddWithValue("@cycleName", cycleName);
                        command.Parameters.AddWithValue("@cycleDescription", cycleDescription);
                        command.Parameters.AddWithValue("@cycleLength", cycleLength);
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"ControllerID {idContr} Cycle plan {i + 1} db exception: {e.Message}");
                }
            }
        }
    }
}
