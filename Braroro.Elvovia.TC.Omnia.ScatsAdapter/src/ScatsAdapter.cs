/*
 * Keeps the SCATS adapter's alarm and incident-plan state in line with what SCATS reports and what
 * commands request. Site status responses become alarm collections: each site's open alarms are
 * kept in _alarmsForSite, so each call can close alarms that vanished or whose detector detail
 * changed. Applied incident plans with a duration are recorded in _dictActiveIncidents and
 * _dictActiveGroups; a once-a-second background loop sends the OFF request when each expires,
 * using the on/off actions held in _dictIncidentPlanIdToActions. A separate alignment writes plan
 * records into the CG_IncidentPlans table and rebuilds that action map. Asset changes and raw
 * responses are written to logs.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Swan;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using CommandType = Braroro.Elvovia.TC.Libs.DataModels.CommandType;

    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// Returns, for every site whose asset is known, the alarms that ended plus every alarm
        /// still open, open ones whether new or carried over. Example: stored {DA, X}, incoming
        /// {DA, Y} with DA detail changed gives old DA ended, X ended, new DA and Y, in that order.
        /// </summary>
        private AlarmCollection GetAlarmCollection(SiteStatusDataResponse response, DateTime receiveDate)
        {
            List<Alarm> list = new List<Alarm>();
            foreach (var site in response.SiteStatusDataList)
            {
                // Sites without a status or alarm detail are skipped entirely, so their stored
                // alarms are neither ended nor resent in this call.
                if (site.SiteStatus == null || site.SiteStatus.AlarmDetails == null)
                    continue;
                var siteExternalId = ScatsUtils.GetSiteExternalId(site.SiteId);
                // The asset is looked up by the site's external id within this Omnia system as a
                // traffic light controller; alarms are only built for a found asset with a Uid.
                var asset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.OmniaSystemUid, AssetType.TrafficLightController));
                if (asset?.Uid == null)
                {
                    Logger.Debug($"Alarm cannot be sent: asset not found for ExternalId={siteExternalId}");
                    continue;
                }

                // _lockAlarms guards _alarmsForSite, which this loop reads, and rewrites for each
                // site.
                lock (_lockAlarms)
                {
                    // A site seen for the first time starts from an empty dictionary, so every
                    // incoming alarm type opens a new alarm.
                    var actual = new Dictionary<AlarmType, Alarm>();
                    var toSend = new Dictionary<AlarmType, Alarm>();
                    if (_alarmsForSite.ContainsKey(site.SiteId))
                    {
                        actual = _alarmsForSite[site.SiteId];
                    }
                    foreach (var alarmType in site.SiteStatus.AlarmDetails.Alarms)
                    {
                        
                        // Each alarm type appears at most once per site; a type repeated in the
                        // incoming list would make the Add into toSend throw.
                        if (!actual.ContainsKey(alarmType))
                        {
                            // A new alarm gets a fresh Uid and starts at the response's receive
                            // time; EndTime stays null while it is open.
                            Alarm alarm = new Alarm
                            {
                                Uid = Guid.NewGuid().ToString(),
                                AssociatedAsset = asset.Uid,
                                ExternalId = siteExternalId,
                                Code = alarmType.ToString(),
                                Description = alarmType.GetDescription(),
                                StartTime = receiveDate,
                                EndTime = null,
                                Parameters = new List<Parameter>()
                            };
                            // Only the detector alarm (DA) carries detector and push-button detail; its
                            // parameters are filled only when that detail is present.
                            if (alarmType == AlarmType.DA && site.SiteStatus.AlarmDetails.DetectorAlarmsDetails != null)
                            {
                                FillDetectorAlarms(alarm, site.SiteStatus.AlarmDetails);
                            }
                            // toSend becomes the site's stored set, so only alarm types present in
                            // this response remain open afterwards.
                            toSend.Add(alarmType, alarm);
                        }
                        else
                        {
                            // ckeck if parameter changes
                            if (alarmType == AlarmType.DA && site.SiteStatus.AlarmDetails.DetectorAlarmsDetails != null)
                            {
                                // For an already-open DA alarm a candidate is built solely to
                                // compare its parameters against the stored ones; it is kept only
                                // if they differ.
                                Alarm updated = new Alarm
                                {
                                    Uid = Guid.NewGuid().ToString(),
                                    AssociatedAsset = asset.Uid,
                                    ExternalId = siteExternalId,
                                    Code = alarmType.ToString(),
                                    Description = alarmType.GetDescription(),
                                    StartTime = receiveDate,
                                    EndTime = null,
                                    Parameters = new List<Parameter>()
                                };
                                FillDetectorAlarms(updated, site.SiteStatus.AlarmDetails);

                                var updatedParameters = updated.Parameters;
                                var actualParameters = actual[alarmType].Parameters;
                                // Both parameter lists are filled by FillDetectorAlarms in the
                                // same order, vehicle detectors then push buttons.
                                bool same = updatedParameters.AreParametersEquals(actualParameters);
                                if (same) // If parameters have not changed
                                {
                                    // Unchanged detail keeps the stored alarm with its original
                                    // Uid and StartTime.
                                    toSend.Add(alarmType, actual[alarmType]);
                                }
                                else
                                {
                                    // Changed detail ends the stored alarm at the receive time and
                                    // replaces it with the candidate, which has a new Uid and
                                    // starts now.
                                    actual[alarmType].EndTime = receiveDate;
                                    list.Add(actual[alarmType]);
                                    toSend.Add(alarmType, updated);
                                }
                            }
                            else
                            {
                                // Non-DA types, and a DA whose detail is absent this time, keep
                                // the stored alarm unchanged.
                                toSend.Add(alarmType, actual[alarmType]);
                            }

                        }

                    }
                    // Stored types missing from the incoming list are the alarms that ended; the
                    // query is lazy, but it runs against the old dictionary, which the
                    // reassignment below does not alter.
                    var deleted = actual.Where(o => !site.SiteStatus.AlarmDetails.Alarms.Contains(o.Key)).Select(x => x.Value);
                    if (deleted != null && deleted.Any())
                    {
                        foreach (var item in deleted)
                        {
                            // Ending means setting EndTime on the stored object itself; it is then
                            // dropped from the site's stored set by the reassignment below.
                            item.EndTime = receiveDate;
                        }
                        list.AddRange(deleted);
                    }

                    // Replacing the stored set under the same lock keeps the next call's
                    // comparison consistent with what was sent now.
                    _alarmsForSite[site.SiteId] = toSend;
                    list.AddRange(toSend.Values);
                }
            }

            // The collection holds ended and open alarms from all sites; an empty response yields
            // an empty collection.
            return new AlarmCollection(list);
        }

        /// <summary>
        /// Appends one "Vehicle detector" parameter per vehicle detector entry, then one "Push
        /// button" parameter per push-button entry, each value being that entry's string form; the
        /// caller must have checked DetectorAlarmsDetails is not null.
        /// </summary>
        private void FillDetectorAlarms(Alarm alarm, SiteAlarmDetails details)
        {
            foreach (var vd in details.DetectorAlarmsDetails.AlarmsForVehicleDetectors)
            {
                alarm.Parameters.Add(new Parameter { Key = "Vehicle detector", Value = vd.ToString() });
            }
            foreach (var pb in details.DetectorAlarmsDetails.AlarmsForPushButtons)
            {
                alarm.Parameters.Add(new Parameter { Key = "Push button", Value = pb.ToString() });
            }
        }

        /// <summary>
        /// Resets the adapter's view of active plans before asking SCATS for their status, so plans
        /// are no longer expired or tracked until recorded again.
        /// </summary>
        private void EnableIncidentManager()
        {
            Logger.Info("Request Incident Manager activation on SCATS");
            lock (_lockActiveIncidents)
            {
                _dictActiveGroups.Clear();
                _dictActiveIncidents.Clear();
            }

            // A UserId of 0 skips the status inquiry; the active dictionaries are cleared either
            // way.
            if (config.SCATSProtocol.UserId != 0)
            {
                SendScatsRequest(new IncidentPlanRequest
                {
                    ActionType = IncidentPlanActionType.InquireStatus,
                    UserId = config.SCATSProtocol.UserId
                });
            }
        }

        #region Incident Plans

        /// <summary>
        /// Sends the incident plan commands to SCATS. A plan applied with a DURATION (minutes) stays
        /// active until then, when CheckIncidentPlansToRemove switches it off; a plan removed by
        /// command is no longer active.
        /// </summary>
        private void SendIncidentPlans(List<Command> commands)
        {
            // The commands are sent first, then the same IncidentPlan commands are converted again
            // to record the state they set.
            SendScatsRequest(commands, new[] { CommandType.IncidentPlan }, commandMessageParser.ToIncidentPlanRequest);

            foreach (var request in commands.Where(c => c.Type == CommandType.IncidentPlan).Select(commandMessageParser.ToIncidentPlanRequest))
            {
                int id = (int)request.IncidentPlanId;
                lock (_lockActiveIncidents)
                {
                    // Example: a plan applied with DURATION 30 gets an expiry 30 minutes after
                    // now; an apply with duration 0 or less is sent but never tracked, so it is
                    // never switched off here.
                    if (request.ActionType == IncidentPlanActionType.APPLY_INCIDENT_PLAN && request.DurationInMinutes > 0)
                    {
                        _dictActiveIncidents[id] = Clock.Now.AddMinutes(request.DurationInMinutes);
                        // Plans belonging to a group mark that group as held by this plan.
                        if (_dictIncidentPlanToGroup.TryGetValue(id, out int group))
                        {
                            _dictActiveGroups[group] = id;
                        }
                        // The OFF request repeats the plan's actions: those aligned from SCATS, else
                        // those of the command that applied it.
                        lock (_lockIncidentPlan)
                        {
                            // Actions already known, from alignment or an earlier apply, are kept;
                            // the command's values only fill a gap.
                            if (!_dictIncidentPlanIdToActions.ContainsKey(id))
                            {
                                _dictIncidentPlanIdToActions[id] = Tuple.Create((int)request.OnActionNumber, (int)request.OffActionNumber);
                            }
                        }
                    }
                    else if (request.ActionType == IncidentPlanActionType.REMOVE_INCIDENT_PLAN && _dictActiveIncidents.Remove(id)
                        && _dictIncidentPlanToGroup.TryGetValue(id, out int group))
                    {
                        // A remove clears the group only when the plan was being tracked and has a
                        // group.
                        _dictActiveGroups.Remove(group);
                    }
                }
            }
        }

        /// <summary>
        /// Called each second by TaskRemoveIncidentPlans; builds an OFF command for each tracked
        /// plan whose expiry has passed, forgets it and its group, and then sends the commands.
        /// </summary>
        protected void CheckIncidentPlansToRemove()
        {
            List<int> lsExpiredIds = new List<int>();
            List<Command> cmds = new List<Command>();

            // Takes _lockActiveIncidents before _lockIncidentPlan, the same order
            // SendIncidentPlans nests them in.
            lock (_lockActiveIncidents)
            lock (_lockIncidentPlan)
            {
                // Expired ids are collected and removed after the loop, since the dictionary
                // cannot change while it is being enumerated.
                foreach(KeyValuePair<int, DateTime> entry in _dictActiveIncidents)
                {
                    // Strictly past expiry: a plan whose expiry equals now waits for the next
                    // pass, about a second later.
                    if((Clock.Now - entry.Value).TotalSeconds > 0)
                    {
                        var newCmd = new Command();

                        newCmd.UId = Guid.NewGuid().ToString();
                        // The command Id is the plan's expiry time as text.
                        newCmd.Id = entry.Value.ToString();
                        newCmd.Type = CommandType.IncidentPlan;
                        newCmd.AssociatedAsset = "SCATS";
                        newCmd.AssociatedSystem = config.OmniaSystemUid;
                        newCmd.Owner = "SCATS ADAPTER";
                        newCmd.StartTime = Clock.Now;
                        // The plan's on/off actions must be present in
                        // _dictIncidentPlanIdToActions; a missing entry makes the indexer throw,
                        // the whole pass ends, nothing is removed and the caller's loop retries
                        // next second.
                        newCmd.Parameters = new List<Parameter>()
                        {
                            new Parameter { Key = "INCIDENT_PLAN_ID", Value = entry.Key },
                            new Parameter { Key = IncidentPlanType.ON_ACTION.ToString(), Value = _dictIncidentPlanIdToActions[entry.Key].Item1.ToString() },
                            new Parameter { Key = IncidentPlanType.OFF_ACTION.ToString(), Value = _dictIncidentPlanIdToActions[entry.Key].Item2.ToString() },
                            new Parameter { Key = "ACTIVE", Value = "OFF" }
                        };

                        cmds.Add(newCmd);

                        lsExpiredIds.Add(entry.Key);
                    }                 
                }

                if(lsExpiredIds.Count > 0)
                {
                    // Example: plans 3 and 7 expiring together log "3-7".
                    Logger.Warn("Disabling incident plans: " + string.Join("-", lsExpiredIds));

                    foreach (int id in lsExpiredIds)
                    {
                        _dictActiveIncidents.Remove(id);
                        // The group entry is removed only when the plan has a group and that group
                        // is currently recorded.
                        if(_dictIncidentPlanToGroup.ContainsKey(id) && _dictActiveGroups.ContainsKey(_dictIncidentPlanToGroup[id]))
                        {
                            _dictActiveGroups.Remove(_dictIncidentPlanToGroup[id]);
                        }
                    }

                }
                
            }

            // The OFF commands are sent after both locks are released, and directly rather than
            // through SendIncidentPlans, since the tracking was already cleared above.
            if(cmds.Count > 0)
            {
                var lsPlansCommands = new List<Command>();
                lsPlansCommands.AddRange(cmds);
                SendScatsRequest(lsPlansCommands, new[] { CommandType.IncidentPlan }, commandMessageParser.ToIncidentPlanRequest);
            }

        }

        /// <summary>
        /// Starts the expiry loop on a task, with a token obtained from _tokenTaskIncidentPlans; it
        /// runs until that token is cancelled.
        /// </summary>
        private void TaskRemoveIncidentPlans()
        {

            var token = _tokenTaskIncidentPlans.GetNew();
            Task.Factory.StartNew(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    try
                    {
                        // Exceptions from a check are caught, so one failing pass does not stop
                        // the loop.
                        CheckIncidentPlansToRemove();
                    }
                    catch (Exception ex)
                    {
                        // A failed check is logged; the next one follows after the delay.
                        Logger.Error("Error during TaskRemoveIncidentPlans", ex);
                    }
                    try
                    {
                        // Waiting on the delay throws when the token is cancelled during it, which
                        // is how the loop is left promptly.
                        Task.Delay(TimeSpan.FromSeconds(1), token.Token).Wait();
                    }
                    catch
                    {
                        // The cancellation thrown by the delay ends the loop; the token is
                        // disposed once the loop exits.
                        break;
                    }
                }
                // Reached only after the loop ends, through cancellation or the break.
                token.Dispose();
            });

        }

        /// <summary>
        /// Starts a loop with no exit that calls QueryGlobalActions and then sleeps for the
        /// configured number of minutes; an interval of 0 repeats it without pause.
        /// </summary>
        private void TaskAlignIncidentPlans()
        {

            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        // Each call gets a new token source that nothing here cancels.
                        QueryGlobalActions(new CancellationTokenSource());
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error during TaskAlignIncidentPlans", ex);
                    }
                    // The sleep blocks the task's thread for the whole interval.
                    System.Threading.Thread.Sleep(TimeSpan.FromMinutes(config.AskIncidentPlansAnagraphicIntervalMinutes));
                }
            });

        }

        /// <summary>
        /// Parses an incident plan response with the configured protocol version and logs it; it
        /// changes no tracked state.
        /// </summary>
        private void ProcessIncidentPlan(byte[] message)
        {
            var recp = new IncidentPlanResponse();
            recp.MergeFrom(message, config.SCATSProtocol.Version);
            Logger.Debug("Incident plan response received --> session number=\"" + recp.Session + "\", response type=\"" +
                                   recp.ResponseType + "\" ");

            // PlanData and StatusUpdate responses write one entry per plan to the
            // SCATS_INCIDENT_PLAN file log; other response types get only the debug line.
            if (recp.ResponseType == IncidentPlanResponseType.PlanData)
            {
                foreach (IncidentPlan ip in recp.IncidentPlanList)
                {
                    FileLogger.Write($"Incident Plan data --> id={ip.IncidentPlanId} name='{ip.IncidentPlanName}'\nstatus:\n{ip.Status.Stringify()}'", "SCATS_INCIDENT_PLAN");
                }
            }
            else if (recp.ResponseType == IncidentPlanResponseType.StatusUpdate)
            {
                foreach (IncidentPlan ip in recp.IncidentPlanList)
                {
                    FileLogger.Write($"Incident Plan status --> id={ip.IncidentPlanId}\nstatus:\n{ip.Status.Stringify()}", "SCATS_INCIDENT_PLAN");
                }
            }
        }

        /// <summary>
        /// Returns null when opening the connection or the query fails; the failure is logged and the
        /// connection closed.
        /// </summary>
        private DataTable RetrieveIncidentPlansFromDB()
        {
            // Stays null unless the query completes.
            DataTable dt = null;

            try
            {
                // Uses the shared _dbOmniaConnection field, which is set back to null on both
                // paths before returning.
                _dbOmniaConnection = new SqlConnection(ScatsAdapter.OmniaDataSource);
                _dbOmniaConnection.Open();

                using (SqlCommand cmd = new SqlCommand(
                        string.Format(
                            "SELECT IncidentPlanID, OnActionID, OffActionID, GroupID, Description FROM CG_IncidentPlans"),
                        _dbOmniaConnection))
                {
                    using (var da = new SqlDataAdapter(cmd))
                    {
                        using (var ds = new DataSet())
                        {
                            da.Fill(ds);
                            // The result is the first table of the filled data set, holding every
                            // row of CG_IncidentPlans.
                            dt = ds.Tables[0];
                        }
                    }
                }

                _dbOmniaConnection.Close();
                _dbOmniaConnection.Dispose();
                _dbOmniaConnection = null;
            }
            catch (Exception e)
            {
                Logger.Error($"Incident plans db exception: {e.Message}");
                _dbOmniaConnection?.Dispose();
                _dbOmniaConnection = null;
            }

            return dt;
        }

        /// <summary>
        /// Runs on a background task and returns at once. Each record is read as name, id, on
        /// action, off action; its id is inserted when absent from the table, updated when
        /// description or action ids differ, and counted as equal otherwise. Only after all records
        /// succeed is the action map replaced. Example: stored plan 5 with actions 10/11 and record
        /// "A","5","10","12" is updated.
        /// </summary>
        private void AlignIncidentPlans(string[] fieldNames, List<string[]> tablerecs)
        {
            Task.Factory.StartNew(() =>
            {
                Stopwatch sw = new Stopwatch();
                Logger.Info("AlignIncidentPlans - Starting...");
                sw.Start();
                int inserted = 0;
                int updated = 0;
                int equals = 0;
                Dictionary<int, Tuple<int, int>> temp = new Dictionary<int, Tuple<int, int>>();
                try
                {
                    // Returns with _dbOmniaConnection null, so the field can be reused for the
                    // writes below.
                    var dt = RetrieveIncidentPlansFromDB();
                    // A null table from the query (its failure logged there) makes AsEnumerable
                    // throw, so the whole alignment is abandoned with a warning.
                    var dictExisting = dt.AsEnumerable().ToDictionary<System.Data.DataRow, int>(r => r.Field<int>("IncidentPlanID"));
                    _dbOmniaConnection = new SqlConnection(ScatsAdapter.OmniaDataSource);
                    _dbOmniaConnection.Open();

                    foreach (string[] arrField in tablerecs)
                    {
                        // A field that is not an integer throws, abandoning the pass; rows already
                        // written stay written and the action map is left as it was.
                        int id = int.Parse(arrField[1]);
                        string name = arrField[0];
                        int onAct = int.Parse(arrField[2]);
                        int offAct = int.Parse(arrField[3]);
                        // An empty table means every record is inserted without lookup.
                        if (dictExisting != null && dictExisting.Count > 0)
                        {
                            // The lookup is a snapshot taken before any writes in this pass.
                            var existing = dictExisting.GetValueOrDefault(id);
                            if (existing != null)
                            {
                                string description = existing.Field<string>("Description");
                                int pos_on_action = existing.Field<int>("OnActionID");
                                int pos_off_action = existing.Field<int>("OffActionID");

                                // Description and both action ids must all match for a record to
                                // count as equal.
                                if (description != name ||
                                    pos_on_action != onAct ||
                                    pos_off_action != offAct)
                                {
                                    UpdateIncidentPlan(_dbOmniaConnection,
                                        id,
                                        name,
                                        onAct,
                                        offAct);
                                    updated++;
                                }
                                else
                                {
                                    equals++;
                                }

                            }

                            else
                            {
                                InsertIncidentPlan(_dbOmniaConnection,
                                    id,
                                    name,
                                    onAct,
                                    offAct);
                                inserted++;
                            }
                        }
                        else
                        {
                            InsertIncidentPlan(_dbOmniaConnection,
                                    id,
                                    name,
                                    onAct,
                                    offAct);
                            inserted++;
                        }

                        // Only the first record for an id enters the new action map.
                        if (!temp.ContainsKey(id))
                        {
                            temp.Add(id, new Tuple<int, int>(onAct, offAct));
                        }

                    }

                    _dbOmniaConnection.Close();
                    _dbOmniaConnection.Dispose();
                    _dbOmniaConnection = null;

                    // The map is cleared and refilled under _lockIncidentPlan, so the expiry check
                    // never sees it half built; plans absent from the records lose their actions.
                    lock (_lockIncidentPlan)
                    {
                        _dictIncidentPlanIdToActions.Clear();
                        _dictIncidentPlanIdToActions.AddRange(temp);
                    }

                }
                catch (Exception ex)
                {
                    // The warning holds the whole exception; the counts and timing are not logged
                    // for a failed pass.
                    Logger.Warn("Align Incident Plans failed: " + ex);
                    _dbOmniaConnection?.Dispose();
                    _dbOmniaConnection = null;
                    return;
                }

                // LoadIncidents runs only when the table changed in this pass.
                if ((updated + inserted) > 0)
                {
                    LoadIncidents();
                }

                sw.Stop();
                Logger.Info(
                    $"AlignIncidentPlans - Done, inserted {inserted} updated {updated} equal {equals} in {sw.ElapsedMilliseconds}ms");
            });
        }

        /// <summary>
        /// Inserts one plan row through the given open connection; a null description is stored as
        /// an empty string.
        /// </summary>
        private void InsertIncidentPlan(SqlConnection dbOmnia,
            int incidentPlanId,
            string description,
            int onId,
            int offId)
        {
            using (SqlCommand cmd = new SqlCommand(@"INSERT INTO CG_IncidentPlans (IncidentPlanID,Description,OnActionID,OffActionID) 
																			VALUES (@incidentPlanId,@description,@onId,@offId)", dbOmnia))
            {
                cmd.Parameters.AddWithValue("@incidentPlanId", incidentPlanId);
                cmd.Parameters.AddWithValue("@description", description ?? string.Empty);
                cmd.Parameters.AddWithValue("@onId", onId);
                cmd.Parameters.AddWithValue("@offId", offId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites description and both action ids of the row with the given id; a null
        /// description is stored as an empty string.
        /// </summary>
        private void UpdateIncidentPlan(SqlConnection dbOmnia,
            int incidentPlanId,
            string description,
            int onId,
            int offId)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE CG_IncidentPlans SET Description=@description, OnActionID=@onId, OffActionID=@offId WHERE IncidentPlanID=@incidentPlanId", dbOmnia))
            {
                cmd.Parameters.AddWithValue("@description", description ?? string.Empty);
                cmd.Parameters.AddWithValue("@onId", onId);
                cmd.Parameters.AddWithValue("@offId", offId);
                cmd.Parameters.AddWithValue("@incidentPlanId", incidentPlanId);
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        /// <summary>
        /// Appends one line per asset to ScatsAssets.log in LogPath, joined by plain concatenation,
        /// each line being the local time in sortable form, the operation and the asset's string
        /// form.
        /// </summary>
        public static void LogAssets(string operation, List<Asset> assets)
        {
            var filePath = ScatsAdapter.LogPath + "ScatsAssets.log";
            try
            {
                // The static lock serializes writers across all instances, since rotation and
                // appends share one file.
                lock (_lockLogAssets)
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        // Past 10,000,000 bytes the log becomes ScatsAssets.bak, replacing any
                        // earlier backup, so at most one backup exists.
                        if (new System.IO.FileInfo(filePath).Length > 1000 * 10000)
                        {
                            var backupFilePath = ScatsAdapter.LogPath + "ScatsAssets.bak";
                            System.IO.File.Delete(backupFilePath);
                            System.IO.File.Move(filePath, backupFilePath);
                        }
                    }

                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, true))
                    {
                        var now = DateTime.Now.ToString("s");
                        // A null list writes one line with just time and operation; an empty list
                        // writes nothing.
                        if (assets == null)
                        {
                            sw.WriteLine(now + " " + operation);
                        }
                        else
                        {
                            foreach (var asset in assets)
                            {
                                sw.WriteLine(now + " " + operation + " " + asset);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any file error is logged as a warning with the path and not rethrown.
                Logger.Warn(filePath + ": " + e.Message);
            }
        }

        /// <summary>
        /// Logs only the operation, with no asset lines.
        /// </summary>
        public static void LogAssets(string operation) => LogAssets(operation, null);

        /// <summary>
        /// Writes the raw bytes at trace level as hex pairs joined by dashes, for example "01-AB".
        /// </summary>
        private void LogResponse(byte[] message)
        {
            Logger.Trace(BitConverter.ToString(message));
        }
    }
}
