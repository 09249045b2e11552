/*
 * Asset side of the SCATS adapter: it asks the remote SCATS system for region details, the site
 * list, action lists and global actions, and turns the answers into per-site status memory and
 * OMNIA database plans. Database queries go out one at a time: SendQuery waits until queryType is
 * back to NoQuery, sets the pending type and sends the request. ProcessDatabaseQuery gathers
 * headings and records up to the last record, hands them to ReadSites, AlignActionLists or
 * AlignIncidentPlans, and then frees the slot. Per-site state lives in the static _dictSites,
 * created on demand by GetSiteStatusMemory under _lockStatusMemory. Site graphics answers are
 * stored there and passed to the signal group, detector and phase agents, while a background loop
 * reloads the incident plan to group map from the OMNIA database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query;
using Unosquare.Swan;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
	public partial class ScatsAdapter : Libs.Abstractions.ServiceHosting.HostedServiceBase
	{
		/// <summary>
		/// The asset types this part deals with; ResponseReceived ignores answers for any other
		/// type.
		/// </summary>
		private Libs.DataModels.AssetType[] _managedAssetTypes = new Libs.DataModels.AssetType[]
		{
			Libs.DataModels.AssetType.TrafficDetector,
			Libs.DataModels.AssetType.SignalGroup,
			Libs.DataModels.AssetType.Phase,
		};

		/// <summary>
		/// Region number to region name, filled by ProcessRegionDetails; AlignActionLists matches
		/// an action list's region column against either the number or the name.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<int, string> _dictRegions;
		/// <summary>
		/// Site number to OMNIA controller ID, as used by AlignActionLists after FillContrCodes; a
		/// site without an entry is taken as its own controller ID.
		/// </summary>
		private Dictionary<int, int> _dictTlcCodes;
		// One for each thread: the incident plan, cycle plan and action list alignments run at
		// the same time.
		[ThreadStatic]
		private static System.Data.SqlClient.SqlConnection _dbOmniaConnection;

		/// <summary>
		/// Incident plan ID to group ID, rebuilt as a whole by LoadIncidents under
		/// _lockActiveIncidents.
		/// </summary>
		private Dictionary<int, int> _dictIncidentPlanToGroup;
		private Dictionary<int, int> _dictActiveGroups;

		private Dictionary<int, DateTime> _dictActiveIncidents;

		/// <summary>
		/// Null until the first AskAssetData call, which is how that call knows it is the first
		/// alignment.
		/// </summary>
		private DateTime? _lastAssetAlignmentPerformed = null;

		bool _startupAlignmentPerformed = false;

		/// <summary>
		/// ID of the next created plan
		/// </summary>
		private int _newControllerPlanId = 1001;

		/// <summary>
		/// A byte, so the sequence numbers of controller details requests run from 0 to 255 and
		/// then start again at 0 in an unchecked build.
		/// </summary>
		private byte _sequenceNumberForTlcDetails = 0;

		/// <summary>
		/// The one database query awaiting its answer; NoQuery means no query is pending and
		/// SendQuery may send the next one.
		/// </summary>
		private QueryType queryType = QueryType.NoQuery;
		/// <summary>
		/// Column headings of the pending query, set when its ColumnHeadings response arrives.
		/// </summary>
		private string[] queryFields = null;
		/// <summary>
		/// Records of the pending query, collected until its last record arrives; null before the
		/// first record.
		/// </summary>
		private List<string[]> queryResponse = null;
		DateTime tNextAlign = default(DateTime);
		// key: incidentplanid, value:onActionId, offActionId
		private Dictionary<int, Tuple<int,int>> _dictIncidentPlanIdToActions = new Dictionary<int, Tuple<int, int>>();

		/// <summary>
		/// Keeps the background database writes of plan alignments from running at the same time.
		/// </summary>
		object _lockPlanCmds = new object();

		#region Asset Object Init and dependencies
		private readonly Agents.ISiteStatusAgent siteStatusCommunicator;
		private readonly Braroro.Elvovia.Libs.DependencyInjection.IDependencyResolver dependencyResolver;
		private readonly Parser.ICommandMessageParser commandMessageParser;
		private readonly Libs.Messaging.IMessageBroker messageBroker;
		private readonly Braroro.Elvovia.Libs.Serialization.IJsonSerializer jsonSerializer;

		private readonly Config.IScatsAdapterConfig config;
		private readonly Libs.StatusMap.IStatusMap statusMap;
		private readonly Libs.Abstractions.Util.ICrypter _security;
		#endregion

		/// <summary>
		/// Is set when the first valid SCATS message arrives from remote SCATS site
		/// </summary>
		DateTime? _lastScatsMessageReceived = null;

		#region Task tokens
		SingleToken _tokenTaskWatchDog = null;
		SingleToken _tokenTaskLogStatus = null;
		SingleToken _tokenTaskDateAndTime = null;
		SingleToken _tokenSiteStatus = null;
		SingleToken _tokenRequestAnagraphic = null;
		SingleToken _tokenTaskDetectorCount = null;
		SingleToken _tokenTaskOmniaAssetUpdater = null;
		#endregion
		// log status of site only when the status changes (from not proxy connected to connection established)
		private bool _isProxyConnectedToScats = false;

		public static string OmniaDataSource;

		/// <summary>
		/// Folder of ScatsSites.log, ScatsAssets.log and the files received from SCATS, ending in a path separator.
		/// </summary>
		public static string LogPath;

		/// <summary>
		/// True during the first asset alignment since start.
		/// </summary>
		public static bool FirstAlign = true;

		/// <summary>
		/// Guard objects for the shared state named in each; the static ones are shared by all
		/// adapter instances.
		/// </summary>
		private readonly static object _lockIncidentPlan = new object();
		private readonly static object _lockLogAssets = new object();

		SingleToken _tokenSignalFeedback = null;


		#region Site status data request 

		readonly object currentSiteStatusRequestLock = new object();
		Omnia.ScatsMessageLib.Parser.SiteStatusRequest currentSiteStatusRequest = null;
		readonly List<ushort> _listSitesFastPolling = new List<ushort>();

		/// <summary>
		/// Holds at most one alarm per alarm type for each site number.
		/// </summary>
		private readonly Dictionary<int, Dictionary<ScatsMessageLib.DataModel.AlarmType, Libs.DataModels.Alarm>> _alarmsForSite = new Dictionary<int, Dictionary<ScatsMessageLib.DataModel.AlarmType, Libs.DataModels.Alarm>>();
		private readonly object _lockAlarms = new object();

		int _counterTlcDiagno = 0;
		int _counterTlcAlarm = 0;
		
		#endregion

		SingleToken _tokenTaskIncidentPlans = null;

		//used for determining if site has sent both signal groups and measurements
		//otherwise triggers are not correct
		System.Collections.Concurrent.ConcurrentDictionary<int, DateTime> _signalGroupDataDictionary = null;

		private int _counterDetMeasurements = 0;
		private int _counterDetDiagno = 0;

		/// <summary>
		/// Static, so every adapter instance in the process shares the same site status memories;
		/// read and write it only under _lockStatusMemory.
		/// </summary>
		private static Dictionary<int, ScatsMessageLib.DataModel.SiteStatusMemory> _dictSites = new Dictionary<int, Omnia.ScatsMessageLib.DataModel.SiteStatusMemory>();
		private readonly static object _lockStatusMemory = new object();
		private readonly static object _lockQuery = new object();
		private readonly static object _lockActiveIncidents = new object();


        /// <summary>
        /// Returns the site's status memory, creating and registering an empty one on first use, so
        /// callers always get the same shared instance for a site ID.
        /// </summary>
        public static Omnia.ScatsMessageLib.DataModel.SiteStatusMemory GetSiteStatusMemory(Int32 siteId)
        {
            Omnia.ScatsMessageLib.DataModel.SiteStatusMemory ssm;
            lock (_lockStatusMemory)
            {
                if (!_dictSites.ContainsKey(siteId))
                {
                    ssm = new Omnia.ScatsMessageLib.DataModel.SiteStatusMemory();
                    _dictSites.Add(siteId, ssm);
                }
                else
                {
                    ssm = _dictSites[siteId];
                }
            }

            return ssm;
        }

		/// <summary>
		/// Clears FullDataAlignmentDone on every known site so that the next alignment treats each
		/// site as not yet fully aligned; the sites themselves and their other data are kept.
		/// </summary>
		private void ResetSites()
        {
			lock (_lockStatusMemory)
			{
				if (_dictSites.Count > 0)
                {
					_dictSites.ForEach((k, v) =>
					{
						v.FullDataAlignmentDone = false;
					});
				}
			}
		}

		/// <summary>
		/// Runs in an endless background loop and reloads every 10 minutes. A failed load is
		/// logged and tried again after the same pause.
		/// </summary>
		private void LoadFromDB()
		{
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				while (true)
				{
					try
					{
						// An exception here also skips LoadActionLists for that round; both are
						// tried again after the pause.
						LoadIncidents();
						LoadActionLists();
					}
					catch (Exception ex)
					{
						Logger.Error("Error during LoadFromDb", ex);
					}
					System.Threading.Thread.Sleep(TimeSpan.FromMinutes(10));
				}
			});
		}

		/// <summary>
		/// Builds the new incident plan to group map apart from the shared one and swaps its
		/// contents in at the end, so a read error leaves the previous map in place.
		/// </summary>
		private void LoadIncidents()
		{
			var newIncidents = new Dictionary<int, int>();

			var dtIncidents = RetrieveIncidentPlansFromDB();
			int count = 0;
			if (dtIncidents != null && dtIncidents.Rows.Count > 0)
			{
				foreach (System.Data.DataRow row in dtIncidents.Rows)
				{
					// Convert.ToInt32 throws on DBNull, so a null plan or action ID fails the
					// whole load and the old map is kept.
					var incident = Convert.ToInt32(row["IncidentPlanID"]);
					var onActionId = Convert.ToInt32(row["OnActionID"]);
					var offActionId = Convert.ToInt32(row["OffActionID"]);
					int? group = null;
					if (row["GroupID"] != DBNull.Value)
					{
						// The unboxing cast needs the column to hold a 32-bit integer; any other
						// numeric type throws.
						group = (int)row["GroupID"];
					}

					if (group != null)
					{
						lock (_lockActiveIncidents)
						{
							// For duplicate plan IDs the first row with a group wins.
							if (!newIncidents.ContainsKey(incident))
							{
								newIncidents.Add(incident, group.Value);
							}
						}
					}

					// Counts every row read, including rows without a group that are not mapped.
					count++;
				}
			}

			if (count > 0)
			{
				Logger.Debug($"Read {count} incident plans from OMNIA DB");
			}

			lock (_lockActiveIncidents)
			{
				// Cleared and refilled under the same lock, so readers never see a half-filled
				// map.
				_dictIncidentPlanToGroup.Clear();
				_dictIncidentPlanToGroup.AddRange(newIncidents);
			}
		}
		private void LoadActionLists()
		{
		}

		private AssetAgents.IAssetAgent GetAgent(Libs.DataModels.AssetType assetType)
		{
			// Agents are registered by asset type name, for example "SignalGroup" for
			// AssetType.SignalGroup.
			return dependencyResolver.Resolve<AssetAgents.IAssetAgent>(assetType.ToString());
		}

		private void QuerySiteList(System.Threading.CancellationTokenSource token)
		{
			// With FilterRegions [3, 7] this adds "and regslotno/1000 in (3,7)", keeping only
			// slots of those regions; with no filter every region is queried.
			string regionfilter = config.FilterRegions != null && config.FilterRegions.Any() ? "and regslotno/1000 in (" + string.Join(",", config.FilterRegions) + ")" : "";
			SendQuery(QueryType.SiteList, new ScatsMessageLib.Parser.DatabaseQueryRequest(@"select distinct intno, ssno, sd1.Descrip, comtype from (regslots as rs
						left outer join SiteDescrips as sd1 on (cast(sd1.SiteKey/1000 as int)=rs.intno and sd1.siteKey % 1000 = 1))
						where intno<>0 and rs.comtype=4 " + regionfilter + @" 
						order by intno"), token, 300);
			Logger.Info("Query for site list");
		}
		private void QueryActionLists(System.Threading.CancellationTokenSource token)
		{
			SendQuery(QueryType.ActionList, new ScatsMessageLib.Parser.DatabaseQueryRequest("SELECT Region, ActionKey, Commands FROM ActionList order by Region, ActionKey"), token, 300);
			Logger.Info("Query for action lists");
		}

		private void QueryGlobalActions(System.Threading.CancellationTokenSource token)
		{
			SendQuery(QueryType.GlobalActions, new ScatsMessageLib.Parser.DatabaseQueryRequest("SELECT Name, Ident, OnAction, OffAction FROM GlobalAction"), token, 300);
			Logger.Info("Query for global actions - incident plans");
		}

		/// <summary>
		/// Starts an alignment round; each step is skipped once the token is cancelled, and since
		/// SendQuery waits for the previous query to finish, the site list is asked only after
		/// region details have come in or the wait has run out.
		/// </summary>
		private void AskAssetData(System.Threading.CancellationTokenSource token)
		{
			// True only on the very first call, when no earlier alignment time is stored.
			FirstAlign = !_lastAssetAlignmentPerformed.HasValue;
			_lastAssetAlignmentPerformed = DateTime.Now;
			ResetSites();

			if (!token.IsCancellationRequested)
			{
				QueryRegionDetails(token);
			}
			if (!token.IsCancellationRequested)
			{
				QuerySiteList(token);
			}

			if (config.EnableAssetAlignment && config.AlignActionLists && !token.IsCancellationRequested)
			{
				AlignCyclePlans();
				if (!token.IsCancellationRequested)
				{
					QueryActionLists(token);
				}
			}
		}

		/// <summary>
		/// Polls once a second while a query is pending; returns true as soon as none is pending
		/// and false after maxwait polls or on cancellation. With maxwait 2 it sleeps twice and
		/// then returns false if the query is still open.
		/// </summary>
		private bool WaitForQueryResults(int maxwait, System.Threading.CancellationTokenSource token)
		{
			while (queryType != QueryType.NoQuery)
			{
				if ((maxwait-- == 0) || (token.Token.IsCancellationRequested))
				{
					return (false);
				}
				System.Threading.Thread.Sleep(1000);
			}
			return (true);
		}

		private void QueryRegionDetails(System.Threading.CancellationTokenSource token)
		{
			SendQuery(QueryType.Regions, new Omnia.ScatsMessageLib.Parser.RegionDetailsRequest(), token, 300);
			Logger.Info("Query for region details");
		}

		/// <summary>
		/// Only one caller at a time may wait and send. The result of the wait is not checked:
		/// after completion, timeout or cancellation alike, the pending state is replaced by the
		/// new query.
		/// </summary>
		private void SendQuery(QueryType type, Omnia.ScatsMessageLib.Parser.ScatsRequest request, System.Threading.CancellationTokenSource token, int? maxWait = 300)
		{
			lock (_lockQuery)
			{
				// With the default 300 this waits up to about five minutes for the previous query.
				WaitForQueryResults(maxWait.Value, token);
				queryResponse = null;
				queryFields = null;
				queryType = type;

				SendScatsRequest(request);
			}
		}

		#region Incoming SCATS messages
		/// <summary>
		/// Region details responses are not database query answers, yet each valid one also frees
		/// the query slot, so a SendQuery waiting on QueryType.Regions continues after the first
		/// region that arrives.
		/// </summary>
		private void ProcessRegionDetails(byte[] message)
		{
			var requestResponse = new ScatsMessageLib.Parser.RegionDetailsResponse();
			requestResponse.MergeFrom(message, this.config.SCATSProtocol.Version);
			// Only region numbers 1 to 254 are used; any other response changes nothing, not even
			// the pending query state.
			if (requestResponse.RegionNumber > 0 && requestResponse.RegionNumber < 255)
			{
				Libs.Abstractions.Logging.Logger.Info("Region Details response received --> " + $"RegionNumber={requestResponse.RegionNumber} - SitesNumber={requestResponse.Sites.Count}");
				int keyToProcess = requestResponse.RegionNumber;
				string valueToAdd = requestResponse.RegionName;

                //used for mappin regionnumber to string representation seen in omnia web
                //multiple sites can be in one region
				if (_dictRegions.ContainsKey(keyToProcess))
				{
					_dictRegions[keyToProcess] = valueToAdd;
				}
				else
				{
                    _dictRegions.AddOrUpdate(keyToProcess, valueToAdd);
				}

				if (requestResponse.Sites.Count > 0)
                {
					foreach (var rsi in requestResponse.Sites)
					{
                        var ssm = GetSiteStatusMemory(rsi.SiteId);
                        ssm.Region = requestResponse.RegionNumber;
                        ssm.SubSystemNumber = rsi.SubsystemNumber;
                        ssm.HasReceivedRegionDetails = true;

                        // Writes back the same instance that GetSiteStatusMemory returned; the
                        // field updates above are made on that shared object.
                        lock (_lockStatusMemory)
                        {
                            _dictSites[rsi.SiteId] = ssm;
                        }
                    }
                }


				queryResponse = null;
				queryFields = null;
				queryType = QueryType.NoQuery;
			}
		}

		private void SendControllerDetailsRequest(int siteId)
		{
			// A LogSite of -1 logs requests for every site at Info level, any other value only for
			// that one site.
			if ((config.LogSite == -1) || (config.LogSite == siteId))
			{
				Libs.Abstractions.Logging.Logger.Info("Send Controller Details Request for site " + siteId.ToString());
			}

			var req = new Omnia.ScatsMessageLib.Parser.ControllerDetailsRequest();
			req.SiteId = siteId;
			req.SequenceNumber = (ushort)_sequenceNumberForTlcDetails++;
			
			SendScatsRequest(req);
		}

		private void SendSiteGraphicsRequest(int siteId)
		{
			if ((config.LogSite == -1) || (config.LogSite == siteId))
			{
				Libs.Abstractions.Logging.Logger.Info("Send Site Graphics Request for site " + siteId.ToString());
			}

			var req = new Omnia.ScatsMessageLib.Parser.SiteGraphicsRequest();
			req.SiteId = siteId;
			SendScatsRequest(req);
		}

		private void ResponseReceived(Libs.DataModels.ResponseStatusType status, Libs.DataModels.Asset asset)
		{
			// Removes the asset from all three agents whatever its type, because the asset is only
			// known to the agent of its own type.
			if (_managedAssetTypes.Contains(asset.Type))
			{
				if (status == Libs.DataModels.ResponseStatusType.RespAccepted)
				{
					Libs.Abstractions.Logging.Logger.Debug($"{asset.Type} \"{asset.ExternalId}\" updated by Asset Manager");
				}
				else
				{
					Libs.Abstractions.Logging.Logger.Warn($"Insert of {asset.Type.ToString()} \"{asset.ExternalId}\" failed: {status.ToString()}");
				}
				GetAgent(Libs.DataModels.AssetType.SignalGroup).Remove(asset);
				GetAgent(Libs.DataModels.AssetType.TrafficDetector).Remove(asset);
				GetAgent(Libs.DataModels.AssetType.Phase).Remove(asset);
			}
		}

		private void ProcessControllerDetails(byte[] message)
		{
			var requestResponse = new Omnia.ScatsMessageLib.Parser.ControllerDetailsResponse();
			requestResponse.MergeFrom(message, this.config.SCATSProtocol.Version);

			// Same message at Info for the site chosen by LogSite (or all sites when it is -1), at
			// Debug otherwise.
			if ((config.LogSite == -1) || (config.LogSite == requestResponse.SiteId))
			{
				Libs.Abstractions.Logging.Logger.Info($"ControllerDetails site {requestResponse.SiteId} " +
					$"Status {requestResponse.Status}, " +
					$"Type {requestResponse.ControllerDetails?.ControllerType}, " +
					$"Protocol version {requestResponse.ControllerDetails?.ProtocolVersion}, " +
					$"Traff version {requestResponse.ControllerDetails?.TraffVersion}");
			}
			else
			{
				Libs.Abstractions.Logging.Logger.Debug($"ControllerDetails site {requestResponse.SiteId} " +
					$"Status {requestResponse.Status}, " +
					$"Type {requestResponse.ControllerDetails?.ControllerType}, " +
					$"Protocol version {requestResponse.ControllerDetails?.ProtocolVersion}, " +
					$"Traff version {requestResponse.ControllerDetails?.TraffVersion}");
			}


			Libs.Abstractions.Logging.Logger.Trace(BitConverter.ToString(message));

			// A response without details is only logged; the site's status memory keeps its
			// previous controller type.
			if (requestResponse.ControllerDetails != null)
			{
				var ssm = GetSiteStatusMemory(requestResponse.SiteId);
				ssm.TlcType = requestResponse.ControllerDetails.ControllerType;
				ssm.HasReceivedControllerDetails = true;

				lock (_lockStatusMemory)
				{
					_dictSites[requestResponse.SiteId] = ssm;
				}
			}
			
		}

		private void ProcessDatabaseQuery(byte[] message)
		{
			var requestResponse = new Omnia.ScatsMessageLib.Parser.DatabaseQueryResponse();
			requestResponse.MergeFrom(message, this.config.SCATSProtocol.Version);

			Logger.Debug($"Database query response received: ResponseType={requestResponse.ResponseType}, " +
				$"Session={requestResponse.Session}, Sequence={requestResponse.Sequence}");

			Logger.Trace(BitConverter.ToString(message));

			// A query answer comes as one ColumnHeadings response followed by Success responses,
			// one record each, the last marked IsLastRecord.
			if (requestResponse.ResponseType == ScatsMessageLib.DataModel.QueryResponseType.ColumnHeadings)
			{
				queryFields = new string[requestResponse.Result.Length];
				for (int i = 0; i < requestResponse.Result.Length; i++)
				{
					queryFields[i] = requestResponse.Result[i];
				}
			}
			else
			{
				if (requestResponse.ResponseType == ScatsMessageLib.DataModel.QueryResponseType.Success)
				{
					if (queryResponse == null)
					{
						queryResponse = new List<string[]>();
					}
					queryResponse.Add(requestResponse.Result);

					if (requestResponse.IsLastRecord)
					{
						Logger.Info($"{queryType.ToSpacedString()} received: {queryResponse.Count} items");
						// Other query types, such as Regions, dispatch nothing, but the slot is
						// still freed below.
						switch (queryType)
						{
							case QueryType.SiteList:
								ReadSites(queryResponse);
								break;
							case QueryType.ActionList:
								AlignActionLists(queryFields, queryResponse);
								break;
							case QueryType.GlobalActions:
								AlignIncidentPlans(queryFields, queryResponse);								
								break;
						}

						queryResponse = null;
						queryFields = null;
						queryType = QueryType.NoQuery;
					}
				}
				else
				{
					// An error response leaves the query pending, so the next SendQuery waits its
					// full maxWait before replacing it.
					Logger.Warn($"{queryType.ToSpacedString()} response error: " +
						$"ResponseType={requestResponse.ResponseType}, " +
						$"Session={requestResponse.Session}, " +
						$"Sequence={requestResponse.Sequence}, " +
						$"SqlErrorMessage=\"{requestResponse.SqlErrorMessage}\"");
				}
			}
		}

		/// <summary>
		/// Each record is read as [Region, ActionKey, Commands]; fieldNames is not used. An action list
		/// of a region (given by its number or its name) becomes a controller plan of type 10000 of
		/// every site of that region; then the run-action-list commands are enabled for the
		/// controllers with such plans. Lists with a time constraint are left out (ActionList.GetId).
		/// </summary>
		private void AlignActionLists(string[] fieldNames, List<string[]> tablerecs)
		{
			// One entry per site and action list; an action list is added for every site of its
			// region.
			var plans = new List<(int Site, Omnia.ScatsMessageLib.DataModel.ActionList ActionList)>();
			foreach (string[] arrField in tablerecs)
			{
				if (arrField.Length < 3)
				{
					Logger.Warn("Action lists, incomplete record");
					continue;
				}
				var actionList = new Omnia.ScatsMessageLib.DataModel.ActionList
				{
					id = Omnia.ScatsMessageLib.DataModel.ActionList.GetId(arrField[1]),
					commands = arrField[2]
				};
				// With _dictRegions {3: "North"}, a record whose first field is "3" or "North"
				// both give regions [3]; a name shared by several regions gives all of them.
				var regions = _dictRegions.Where(r => r.Key.ToString() == arrField[0] || r.Value == arrField[0]).Select(r => r.Key).ToList();
				if (actionList.id <= 0 || regions.Count == 0)
				{
					Logger.Warn($"Action list \"{string.Join(",", arrField)}\" left out");
					continue;
				}
				lock (_lockStatusMemory)
				{
					// If region 3 holds sites 101 and 102, this adds (101, list) and (102, list).
					plans.AddRange(_dictSites.Where(s => regions.Contains(s.Value.Region)).Select(s => (s.Key, actionList)));
				}
			}
			// As for the site list, an answer without action lists changes nothing.
			if (plans.Count == 0)
				return;

			// The database is written apart from the SCATS messages, as AlignIncidentPlans does.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				// _dbOmniaConnection is per thread, so the connection opened here is the one
				// SaveActionListPlan and the other helpers see only because they run on this same
				// task thread.
				lock (_lockPlanCmds)
				{
					try
					{
						_dbOmniaConnection = new System.Data.SqlClient.SqlConnection(OmniaDataSource);
						_dbOmniaConnection.Open();
						FillContrCodes();
						foreach (var (site, actionList) in plans)
						{
							// As for cycle plans, a site missing from the map is its own controller.
							if (!_dictTlcCodes.TryGetValue(site, out int idContr))
								idContr = site;
							SaveActionListPlan(idContr, actionList);
						}
						EnableCommands();
						_dbOmniaConnection.Close();
						_dbOmniaConnection.Dispose();
						_dbOmniaConnection = null;
					}
					catch (Exception e)
					{
						// Any failure ends the round for all remaining plans; the connection is
						// disposed so the next round opens a fresh one.
						Logger.Warn("Align action lists failed: " + e.Message);
						_dbOmniaConnection?.Dispose();
						_dbOmniaConnection = null;
					}
				}
			});
		}

		/// <summary>
		/// Updates the controller's plan of the action list, or adds it with the next ControllerPlanID
		/// of the table (as SaveCyclePlans does). A failing plan is logged and skipped.
		/// </summary>
		private void SaveActionListPlan(int idContr, Omnia.ScatsMessageLib.DataModel.ActionList actionList)
		{
			// The update first revives and renames an existing plan with the same controller,
			// action list ID and type 10000. Only when no row matched is a new one inserted, with
			// the table's largest ControllerPlanID plus one, for example 58 when the largest is
			// 57, or 1 when the table is empty.
			string sql = @"
update PL_ControllerPlans set Name = @name, Description = @commands, Deleted = 0, LastUpdate = getdate(), Username = 'ScatsAdapter'
	where ControllerID = @idContr and ProgressID = @progressID and ControllerPlanTypeID = @typeActionList
if @@rowcount = 0
	insert into PL_ControllerPlans(ControllerPlanID, ControllerID, ProgressID, ControllerPlanTypeID, Name, Description, CreationTime, Username)
	select isnull(max(ControllerPlanID),0)+1, @idContr, @progressID, @typeActionList, @name, @commands, getdate(), 'ScatsAdapter' from PL_ControllerPlans
";
			try
			{
				using (var command = new System.Data.SqlClient.SqlCommand(sql, _dbOmniaConnection))
				{
					command.Parameters.AddWithValue("@idContr", idContr);
					command.Parameters.AddWithValue("@progressID", actionList.id);
					command.Parameters.AddWithValue("@typeActionList", 10000);
					// An action list with ID 12 is named "Action list 12"; its command text goes
					// into Description.
					command.Parameters.AddWithValue("@name", "Action list " + actionList.id);
					command.Parameters.AddWithValue("@commands", actionList.commands);
					command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				// The error is only logged, so the caller goes on with the next plan.
				Logger.Error($"ControllerID {idContr} Action list {actionList.id} db exception: {e.Message}");
			}
		}

		/// <summary>
		/// Appends the site's graphics records to ScatsSites.log, after the site list that ReadSites
		/// writes there.
		/// </summary>
		private void LogScatsSites(Omnia.ScatsMessageLib.Parser.SiteGraphicsResponse response)
		{
			// LogPath must end in a path separator, because the file name is joined to it as it
			// stands.
			var filePath = LogPath + "ScatsSites.log";
			try
			{
				// Each call appends one block headed by the site number and a sortable local time,
				// followed by the response data as text.
				System.IO.File.AppendAllText(filePath, $"Site {response.SiteId} graphics at {DateTime.Now:s}{Environment.NewLine}{response.Data.Stringify()}{Environment.NewLine}");
			}
			catch (Exception e)
			{
				// A write failure is logged and otherwise ignored.
				Logger.Warn(filePath + ": " + e.Message);
			}
		}

		private void ProcessSiteGraphics(byte[] message)
		{
			var siteGraphicsResponse = new Omnia.ScatsMessageLib.Parser.SiteGraphicsResponse();
			siteGraphicsResponse.MergeFrom(message, this.config.SCATSProtocol.Version);
			// Only OK responses are stored and forwarded; anything else is dropped without
			// logging.
			if (siteGraphicsResponse.Status != ScatsMessageLib.DataModel.SiteGraphicsResponseStatus.OK)
                return;
			if ((config.LogSite == -1) || (config.LogSite == siteGraphicsResponse.SiteId))
			{
				Libs.Abstractions.Logging.Logger.Info("Site Graphics response received for site \"" + siteGraphicsResponse.SiteId.ToString() + "\"");
				Libs.Abstractions.Logging.Logger.Info(BitConverter.ToString(message));
			}
			else
			{
				Libs.Abstractions.Logging.Logger.Debug("Site Graphics response received for site \"" + siteGraphicsResponse.SiteId.ToString() + "\"");
				Libs.Abstractions.Logging.Logger.Trace(BitConverter.ToString(message));
			}
			// The raw message bytes, not the parsed response, are kept as the site's graphics
			// data.
			var ssm = GetSiteStatusMemory(siteGraphicsResponse.SiteId);
			ssm.HasReceivedSiteGraphicsData = true;
			ssm.SiteGraphics = message;
			lock (_lockStatusMemory)
            {
				_dictSites[siteGraphicsResponse.SiteId] = ssm;
            }

			// The parsed response goes to each of the three agents, which take from it their own
			// asset type.
			GetAgent(Libs.DataModels.AssetType.SignalGroup).Send(siteGraphicsResponse);
			GetAgent(Libs.DataModels.AssetType.TrafficDetector).Send(siteGraphicsResponse);
			GetAgent(Libs.DataModels.AssetType.Phase).Send(siteGraphicsResponse);
			// The file write runs off the receiving thread so that message handling does not wait
			// for disk access.
			System.Threading.Tasks.Task.Run(() =>
			{
				LogScatsSites(siteGraphicsResponse);
			});
		}
		#endregion

	}
}
