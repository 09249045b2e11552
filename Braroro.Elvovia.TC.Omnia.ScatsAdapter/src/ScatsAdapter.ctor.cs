/*
 * Runs the SCATS adapter as a hosted service, linking the SCATS proxy, OMNIA commands and the
 * asset manager through the message broker. OnStart subscribes one handler to every incoming
 * topic; that handler sends SCATS frames, command lists and asset responses each to their own
 * processing. Each background loop takes its cancellation token from its own SingleToken field
 * through GetNew and ends when that token is cancelled. The connection flag is set by each
 * incoming SCATS frame and cleared by the watchdog. Requests are dropped while the flag is false,
 * so the first frame after a silence restarts the request loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.PubSub;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using Command = Braroro.Elvovia.TC.Libs.DataModels.Command;

    /// <summary>
    /// Implements the SCATS Adapter.
    /// </summary>
    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// Seconds without any SCATS message after which the watchdog holds the proxy disconnected.
        /// </summary>
        private const int WatchDogTimeoutSeconds = 300;

        /// <summary>
        /// Stores the injected services and creates the lookup maps and one SingleToken per
        /// background loop. No loop or subscription starts here; that waits for OnStart.
        /// </summary>
        public ScatsAdapter(Agents.ISiteStatusAgent siteStatusCommunicator,
            Braroro.Elvovia.Libs.DependencyInjection.IDependencyResolver dependencyResolver,
            Parser.ICommandMessageParser commandMessageParser,
            IMessageBroker messageBroker,
            Braroro.Elvovia.Libs.Serialization.IJsonSerializer jsonSerializer,
            IScatsAdapterConfig config,
            IStatusMap statusMap,
            Libs.Abstractions.Util.ICrypter security)
        {
            this.siteStatusCommunicator = siteStatusCommunicator;
            this.dependencyResolver = dependencyResolver;
            this.commandMessageParser = commandMessageParser;
            this.messageBroker = messageBroker;
            this.jsonSerializer = jsonSerializer;
            this.config = config;
            this.statusMap = statusMap;
            this._security = security;

            // Only the region map and the signal group map are ConcurrentDictionary instances. The
            // TLC code, incident plan, active group and active incident maps are plain Dictionary
            // instances, so they are not built for unsynchronised use from several threads.
            _dictRegions = new ConcurrentDictionary<int, string>();
            _dictTlcCodes = new Dictionary<int, int>();
            _dictIncidentPlanToGroup = new Dictionary<int, int>();
            _dictActiveGroups = new Dictionary<int, int>();
            _dictActiveIncidents = new Dictionary<int, DateTime>();
            _signalGroupDataDictionary = new ConcurrentDictionary<int, DateTime>();

            // One token holder per loop lets StopAllTasks cancel each loop on its own. A loop that
            // is started again, such as the date request on reconnection, draws its token again
            // through GetNew.
            _tokenTaskWatchDog = new SingleToken();
            _tokenTaskLogStatus = new SingleToken();
            _tokenTaskDateAndTime = new SingleToken();
            _tokenSiteStatus = new SingleToken();
            _tokenRequestAnagraphic = new SingleToken();
            _tokenTaskDetectorCount = new SingleToken();
            _tokenTaskOmniaAssetUpdater = new SingleToken();
            _tokenSignalFeedback = new SingleToken();
            _tokenTaskIncidentPlans = new SingleToken();
        }

        /// <summary>
        /// Listens on every incoming topic and starts the tasks the settings ask for.
        /// </summary>
        protected override void OnStart()
        {
            // The configuration values are copied before any loop starts, because later code reads
            // these properties and not the config object.
            OmniaDataSource = config.OmniaDataSource;
            LogPath = config.LogPath;
            // ReadSysLx reads the files SCATS sends from where FileResponse writes them.
            FileResponse.LogPath = LogPath;
            // A null or empty LogPath skips directory creation. Directory.CreateDirectory does
            // nothing when the folder already exists, so a restart does not fail here.
            if (!string.IsNullOrEmpty(LogPath))
            {
                Directory.CreateDirectory(LogPath);
            }

            // Every configured topic goes to the same handler, which tells messages apart by
            // runtime type, so any topic may carry any mix of frames, commands and responses.
            foreach (var topic in config.MessageBrokerIncomingTopics)
            {
                messageBroker.Subscribe(topic, OnMessageReceived);
                Logger.Info("Listening on " + topic);
            }

            // These three loops run whether or not SCATS is reachable. The loops that send SCATS
            // requests are started later by ProcessScatsMessage once a frame arrives.
            TaskWatchDog();
            TaskLogStatus();
            TaskOmniaAssetUpdater();

            if (config.EnableLiveData)
            {
                // The loop starts now, but its requests are dropped by SendScatsRequest until the
                // proxy counts as connected.
                TaskSignalFeedback();
            }

            if (config.AlignIncidentPlans)
            {
                // Only the removal loop and the database load run at startup; the alignment loop
                // itself waits for the first SCATS frame.
                TaskRemoveIncidentPlans();
                LoadFromDB();
            }
        }

        protected override void OnStop()
        {
            // Ends in killing the process, so a stop request never returns control normally.
            StopAllTasks();
        }

        /// <summary>
        /// Hands each message of an incoming topic to its handler by its type: SCATS frames from the
        /// proxy, OMNIA commands and the asset manager's replies.
        /// </summary>
        private void OnMessageReceived(object message)
        {
            // Type patterns are tried in order. A null message matches none of them and reaches
            // the default branch, where the type in the warning prints as empty.
            switch (message)
            {
                case ScatsMessageContainer container:
                    ProcessScatsMessage(container.Data);
                    break;
                // The whole list goes to three handlers in turn, and each picks out only its own
                // command types, so one list may start feedback, a status request and an incident
                // plan together.
                case List<Command> commands:
                    StartStopSignalFeedback(commands);
                    SendSiteStatusRequest(commands);
                    SendIncidentPlans(commands);
                    break;
                case Response response:
                    // A response with null Content or null Items gives no calls. Otherwise every
                    // asset is reported with the single status of the whole response.
                    foreach (var asset in response.Content?.Items ?? new List<Asset>())
                    {
                        ResponseReceived(response.Status, asset);
                    }
                    break;
                default:
                    Logger.Warn($"Message of type {message?.GetType()} not handled");
                    break;
            }
        }

        private void ProcessScatsMessage(byte[] message)
        {
            // A frame shorter than three bytes is dropped before the timestamp is touched, so it
            // does not count as a sign of life for the watchdog.
            if (message == null || message.Length < 3)
            {
                Logger.Warn("SCATS message without a header dropped");
                return;
            }

            // firstMessage is true only while no frame has yet set the timestamp; later
            // reconnections see false.
            bool firstMessage = _lastScatsMessageReceived == null;
            _lastScatsMessageReceived = DateTime.Now;
            // The flag goes from false to true here, either at startup or after the watchdog
            // cleared it following 300 silent seconds.
            if (!_isProxyConnectedToScats)
            {
                _isProxyConnectedToScats = true;
                Logger.Info("SCATS proxy connected");

                // Requests are dropped while the proxy is not connected, so the tasks that send them
                // start (over) now: SCATS gets the date, the asset data queries, the site status
                // subscription and the detector count request at once.
                TaskDateAndTime();
                TaskQueryForAssetData();
                // The incident plan alignment runs for good once started, so only the first message
                // starts it.
                if (firstMessage && config.AlignIncidentPlans)
                {
                    // The alignment loop and the incident manager are started only on that first
                    // frame, so a reconnection does not start a second copy.
                    TaskAlignIncidentPlans();
                    EnableIncidentManager();
                }
                if (config.EnableLiveData)
                {
                    TaskSiteStatus();
                }
                if (config.EnableMeasurementData)
                {
                    TaskDetectorCount();
                }
            }

            // The message type is read from the frame header. Types not listed go to LogResponse
            // instead of being dropped silently.
            switch (ScatsUtils.GetMessageType(message))
            {
                case MessageType.RegionDetails:
                    ProcessRegionDetails(message);
                    break;
                case MessageType.ControllerDetails:
                    ProcessControllerDetails(message);
                    break;
                case MessageType.DatabaseQuery:
                    ProcessDatabaseQuery(message);
                    break;
                case MessageType.SiteGraphics:
                    ProcessSiteGraphics(message);
                    break;
                case MessageType.File:
                    ProcessFile(message);
                    break;
                case MessageType.SiteStatus:
                    ProcessSiteStatus(message);
                    break;
                case MessageType.SubsystemStatus:
                    ProcessSubsystemStatus(message);
                    break;
                case MessageType.IncidentPlan:
                    ProcessIncidentPlan(message);
                    break;
                case MessageType.DetectorCount:
                    ProcessDetectorCount(message);
                    break;
                default:
                    LogResponse(message);
                    break;
            }
        }

        /// <summary>
        /// Holds the proxy disconnected when no SCATS message has come for WatchDogTimeoutSeconds;
        /// requests wait until the next message.
        /// </summary>
        private void TaskWatchDog()
        {
            // The check runs every 10 seconds, so a silence is noticed between 300 and about 310
            // seconds after the last frame. For example, with the last frame at 12:00:00, the
            // check at 12:05:05 finds 305 seconds and clears the flag.
            var token = _tokenTaskWatchDog.GetNew();

            Task.Run(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    // Value is read only when the flag is true, and ProcessScatsMessage sets the
                    // timestamp just before it sets the flag.
                    if (_isProxyConnectedToScats && (DateTime.Now - _lastScatsMessageReceived.Value).TotalSeconds > WatchDogTimeoutSeconds)
                    {
                        _isProxyConnectedToScats = false;
                        Logger.Warn($"No SCATS message since {_lastScatsMessageReceived:s}: SCATS proxy disconnected");
                    }

                    try
                    {
                        // Waiting on a cancelled Task.Delay throws an AggregateException. The
                        // catch turns that into the exit from the loop, and the token is then
                        // disposed.
                        Task.Delay(10000, token.Token).Wait();
                    }
                    catch
                    {
                        break;
                    }
                }
                token.Dispose();
            });
        }

        /// <summary>
        /// Logs every minute the state of the SCATS link and what was sent to OMNIA since the last
        /// report.
        /// </summary>
        private void TaskLogStatus()
        {
            // The delay comes first, so the first report appears one minute after startup instead
            // of at once.
            var token = _tokenTaskLogStatus.GetNew();

            Task.Run(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    try
                    {
                        Task.Delay(60000, token.Token).Wait();
                    }
                    catch
                    {
                        break;
                    }

                    // Interlocked.Exchange reads each counter and resets it to zero in one atomic
                    // step, so an increment made during the report goes into the next minute. For
                    // example, 40 alarms counted gives "TLC alarms 40", and the counter starts
                    // again from 0.
                    Logger.Info($"SCATS proxy {(_isProxyConnectedToScats ? "connected" : "not connected")}, last SCATS message {_lastScatsMessageReceived:s}; " +
                        $"sent in the last minute: TLC diagnostics {Interlocked.Exchange(ref _counterTlcDiagno, 0)}, " +
                        $"TLC alarms {Interlocked.Exchange(ref _counterTlcAlarm, 0)}, " +
                        $"detector diagnostics {Interlocked.Exchange(ref _counterDetDiagno, 0)}, " +
                        $"detector measurements {Interlocked.Exchange(ref _counterDetMeasurements, 0)}");
                }
                token.Dispose();
            });
        }

        private void StopAllTasks()
        {
            // Every loop token is cancelled before the kill. A loop that is sleeping or inside its
            // delay may not reach its own Dispose before the process ends.
            _tokenTaskOmniaAssetUpdater.Cancel();
            _tokenTaskWatchDog.Cancel();
            _tokenTaskLogStatus.Cancel();
            _tokenTaskDetectorCount.Cancel();
            _tokenTaskIncidentPlans.Cancel();
            _tokenTaskDateAndTime.Cancel();
            _tokenSiteStatus.Cancel();
            _tokenRequestAnagraphic.Cancel();
            _tokenSignalFeedback.Cancel();

            var proc = Process.GetCurrentProcess();
            // Killing the current process ends it at once; nothing after this call on the stop
            // path runs.
            proc.Kill();
        }

        /// <summary>
        /// Calls UpdateOmniaTlc at once and then once a minute. The delay comes after the work, so
        /// a slow update pushes the next one back by its own run time.
        /// </summary>
        private void TaskOmniaAssetUpdater()
        {
            var token = _tokenTaskOmniaAssetUpdater.GetNew();

            Task.Run(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    UpdateOmniaTlc();  // performs a DB "call back" to the OMNIA SQL DB from the SQL DB 

                    try
                    {
                        Task.Delay(60000, token.Token).Wait();
                    }
                    catch
                    {
                        break;
                    }
                }
                token.Dispose();
            });

            Logger.Warn("TaskOmniaAssetUpdater cancelled", "TaskOmniaAssetUpdater");
        }

        /// <summary>
        /// Asks SCATS for its date and time at once and then every AskDateTimeInterval seconds; for
        /// example, 30 gives a delay of 30000 ms. Each restart after a reconnection sends a new
        /// request straight away.
        /// </summary>
        private void TaskDateAndTime()
        {
            var token = _tokenTaskDateAndTime.GetNew();

            Task.Run(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    SendScatsRequest(new DateTimeRequest());

                    try
                    {
                        Task.Delay(config.AskDateTimeInterval * 1000, token.Token).Wait();
                    }
                    catch
                    {
                        break;
                    }
                }
                token.Dispose();
            });

        }

        /// <summary>
        /// Sends an IDL detector count request at once and then every 120 seconds, while
        /// measurement data is enabled.
        /// </summary>
        private void TaskDetectorCount()
        {
            var token = _tokenTaskDetectorCount.GetNew();

            Task.Run(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    SendScatsRequest(new DetectorCountRequest(DetectorCountRequestType.IDL));

                    try
                    {
                        Task.Delay(120000, token.Token).Wait();
                    }
                    catch                     
                    {                         
                        break;
                    }
                }
                token.Dispose();
            });
        }

        /// <summary>
        /// Polls site status every AskTlcStatusInterval seconds. It passes null in place of a
        /// command list, unlike the command path in OnMessageReceived.
        /// </summary>
        private void TaskSiteStatus()
        {
            var token = _tokenSiteStatus.GetNew();

            Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    SendSiteStatusRequest(null);

                    try
                    {
                        Task.Delay(config.AskTlcStatusInterval * 1000, token.Token).Wait();
                    }
                    catch
                    {
                        break;
                    }
                }
                token.Dispose();
            });

        }

        /// <summary>
        /// This task performs queries to OMNIA to retrieve the current alignment of OMNIA assets and registered
        /// hardware of any type.
        /// </summary>
        private void TaskQueryForAssetData()
        {
            // Checks twice a second whether the asset data query is due. Before any alignment has
            // been recorded, it uses a daily window that starts at midnight plus the offset. After
            // that, it uses the interval since the last alignment.
            var token = _tokenRequestAnagraphic.GetNew();

            Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    // A zero or negative interval is replaced by one day, 86400 seconds. The value
                    // is written back into the config object, so other readers see the new value
                    // too.
                    if (config.AskTlcAnagraphicInterval <= 0)
                    {
                        config.AskTlcAnagraphicInterval = 86400; // safety net, since 0 seconds means execute continuous
                    }

                    var current = DateTime.Now;

                    if (!_lastAssetAlignmentPerformed.HasValue)
                    {
                        var executionWindowStart = current.Date;

                        // apply offset defined for daily task if there is one
                        if (config.AskTlcAnagraphicOffset > 0)
                        {
                            // The offset is taken modulo one day, so 93600 seconds gives 3600 and
                            // the window opens at 01:00.
                            executionWindowStart = executionWindowStart.AddSeconds(config.AskTlcAnagraphicOffset % 86400);
                        }

                        // compute number of seconds elapsed since the start of the execution day
                        var currentSeconds = (int)(current - executionWindowStart).TotalSeconds;

                        // The first pass always queries, because _startupAlignmentPerformed starts
                        // false. After that, while no alignment time is recorded, it queries only
                        // when the truncated seconds are 0. The int cast truncates toward zero, so
                        // both 01:00:00.4 and 00:59:59.6 count as 0 for a 01:00 window.
                        if (currentSeconds == 0 || !_startupAlignmentPerformed)
                        {
                            _startupAlignmentPerformed = true;
                            AskAssetData(token);
                        }
                    }
                    else if ((current - _lastAssetAlignmentPerformed.Value).TotalSeconds >= config.AskTlcAnagraphicInterval)
                    {
                        AskAssetData(token);
                    }

                    try
                    {
                        Task.Delay(500, token.Token).Wait();
                    }
                    catch
                    {
                        break;
                    }
                }
                token.Dispose();
            });

        }

        /// <summary>
        /// Process the set of arriving commands and checks if there are any signal feedback commands to respond to
        /// </summary>
        /// <param name="commands"></param>
        private void StartStopSignalFeedback(List<Command> commands)
        {
            // Stop commands are handled before start commands. A list holding both for the same
            // site therefore leaves that site polled.
            try
            {
                //check for STOP SIGNAL FEEDBACK to disable continuous polling
                foreach (var assetUid in commands
                    .Where(x => x.Type == CommandType.StopSiteSignalFeedbackRequest)
                    .Select(x => x.AssociatedAsset))
                {
                    if (assetUid == null)
                    {
                        Logger.Warn("Stop site signal feedback cannot be sent: asset uid null");
                        continue;
                    }

                    // validate the asset

                    var asset = statusMap.Asset.Get(assetUid.ToLower());
                    if (asset == null)
                    {
                        Logger.Warn("Stop site signal feedback request cannot be sent: asset not found for uid=" + assetUid);
                        continue;
                    }

                    if (asset.Type != AssetType.TrafficLightController)
                    {
                        Logger.Warn("Stop site signal feedback request cannot be sent: asset is not a traffic light controller for uid=" + assetUid + " (" + asset.Type + ")");

                        continue;
                    }
                                     
                    //validate ExternalId and remove the site from the watchlist 
                    var siteId = ScatsUtils.GetSiteIdFromExternalId(asset.ExternalId);
                    // The watchlist is locked while it is read or changed, because the signal
                    // feedback loop reads it from another thread.
                    lock (_listSitesFastPolling)
                    {
                        if (_listSitesFastPolling.Contains(siteId))
                        {
                            _listSitesFastPolling.Remove(siteId);
                            Logger.Info("Stop signal feedback for site: " + siteId);
                        }
                    }
                }

                //check for START SIGNAL FEEDBACK to add siteId to "fast polling list"
                foreach (var assetUid in commands
                    .Where(x => x.Type == CommandType.StartSiteSignalFeedbackRequest)
                    .Select(x => x.AssociatedAsset))
                {
                    if (assetUid == null)
                    {
                        Logger.Warn("Start site signal feedback cannot be sent: asset uid null");
                        continue;
                    }

                    // validate the asset

                    var asset = statusMap.Asset.Get(assetUid.ToLower());
                    if (asset == null)
                    {
                        Logger.Warn("Start site signal feedback request cannot be sent: asset not found for uid=" + assetUid);
                        continue;
                    }

                    if (asset.Type != AssetType.TrafficLightController)
                    {
                        Logger.Warn("Start site signal feedback request cannot be sent: asset is not a traffic light controller for uid=" + assetUid + " (" + asset.Type + ")");

                        continue;
                    }

                    //validate ExternalId and subscribe for signal feedback in the watchlist 
                    ushort siteId = ScatsUtils.GetSiteIdFromExternalId(asset.ExternalId); 

                    lock (_listSitesFastPolling)
                    {
                        // Adding only when absent keeps each site at most once in the watchlist,
                        // however many start commands arrive for it.
                        if (!_listSitesFastPolling.Contains(siteId))
                        {
                            _listSitesFastPolling.Add(siteId);
                            Logger.Info("Start signal feedback for site: " + siteId);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // An exception anywhere in the method skips the rest of the batch. This includes a
                // null command list, which makes Where throw.
                Logger.Error("Start/stop site signal feedback request failed: " + x.Message);
            }
        }

        /// <summary>
        /// Given a set of OMNIA commands of any type, filters those of a given type and, for each of them, invokes the provided
        /// parser function that subsequently triggers a query or command request to be sent to SCATS. 
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="validTypes"></param>
        /// <param name="parser"></param>
        private void SendScatsRequest(List<Command> commands, CommandType[] validTypes, Func<Command, ScatsRequest> parser)
        {
            try
            {
                // Command types not in validTypes are ignored, and a parser that returns null
                // makes no request. An exception thrown by a parser is caught below and stops the
                // requests still to be built.
                commands.Where(x => validTypes.Contains(x.Type))
                        .Select((Command c) => parser(c))
                        .WhereNotNull()
                        .ForEachItem((ScatsRequest r) => SendScatsRequest(r));
            }
            catch (Exception x)
            {
                Logger.Warn($"SendScatsRequest failed: {x.Message}", x);
            }
        }

        /// <summary>
        /// Sends a SCATS request if a MB connection via the Proxy exists and the request has content
        /// </summary>
        /// <param name="request"></param>
        private void SendScatsRequest(ScatsRequest request)
        {
            // only send PDU's to SCATS proxy if we have a registered connection
            if (!_isProxyConnectedToScats || request == null)
            {
                return;
            }

            try
            {
                // The PDU is built for the configured protocol version, and a null PDU means there
                // is nothing to send.
                var pdu = request.GetRequestMessage(config.SCATSProtocol.Version);

                if (pdu == null) { return; }

                Logger.Debug($"Sending SCATS request type: {request.MessageType}");

                // forward to proxy via MB
                messageBroker.Send(config.MessageBrokerTopicSendScatsRequests, new ScatsMessageContainer
                {
                    Data = pdu
                });

            }
            catch (Exception x)
            {
                // request is known to be non-null here, because of the check at the top.
                Logger.Error("Send MB request " + Enum.GetName(typeof(MessageType), request.MessageType) + " failed", x);
            }
        }

        /// <summary>
        /// Enables execute command for all controllers
        /// </summary>
        private void EnableCommands()
        {
            // If no command is named 'ScatsRunActionList$1', @FirstCmdId keeps its preset value.
            // The batch disables the rights for three consecutive command ids, then maps each
            // non-deleted plan type from 10000 to 10002 onto one of them. For example, with a
            // first id of 111, plan type 10002 becomes command 113. Each controller and command
            // pair is then enabled, or added with the next RightID after the current maximum.
            string sqlCommand = @"
declare @FirstCmdId int = 111
select @FirstCmdId = CommandID from UC_Commands where name = 'ScatsRunActionList$1'

update UC_ControllerRights set Enabled = 0 where CommandID between @FirstCmdId and @FirstCmdId+2

select ControllerId, ControllerPlanTypeID-10000 + @FirstCmdId as CommandId into #TempCommands
from PL_ControllerPlans where deleted = 0 and ControllerPlanTypeID between 10000 and 10002
group by ControllerId, ControllerPlanTypeID

declare @ContrId int
declare @CmdId int
declare @RightId int

select @RightId = isnull(max(RightId), 0) from UC_ControllerRights

WHILE EXISTS(SELECT top 1 1 FROM #TempCommands)
	begin
   	select top 1 @ContrId = ControllerID, @CmdId = CommandId from #TempCommands

	--print 'contr ' + cast(@ContrId as varchar) + ' cmd ' + cast(@CmdId as varchar)

	if exists(select 1 from UC_ControllerRights where ControllerID = @ContrId and CommandID = @CmdId)
		begin
		update UC_ControllerRights set[Enabled] = 1 where ControllerID = @ContrId and CommandID = @CmdId
		end
	else
		begin
		set @RightId = @RightId + 1
		insert into UC_ControllerRights(RightID, ControllerID, CommandID,[Enabled]) values(@RightId, @ContrId, @CmdId, 1)
		end

	delete from #TempCommands where ControllerID=@ContrId and CommandId=@CmdId
	end

drop table #TempCommands
";
            try
            {
                // The command runs on _dbOmniaConnection as it stands, so that connection must
                // already be open. If it is not, ExecuteNonQuery throws and the error is logged
                // below.
                using (var cmd = new SqlCommand(sqlCommand, _dbOmniaConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception x)
            {
                Logger.Error($"Enable action list command failed: {x.Message}");
                // The full SQL text is logged with the error, so the failing batch can be run by
                // hand.
                Logger.Info(sqlCommand);
            }
        }

        /// <summary>
        /// Starts a fast-polling task for signal feedback requests at the Site level
        /// </summary>
        private void TaskSignalFeedback()
        {
            var token = _tokenSignalFeedback.GetNew();
            // The request object is built once and reused; only its site list changes between
            // rounds.
            Task.Factory.StartNew(() =>
            {
                int lastExecution = Environment.TickCount;

                //prepare request data
                SiteStatusRequest request = new SiteStatusRequest
                {
                    RequestType       = SiteStatusRequestType.NormalTLC,
                    RequestSubType    = SiteStatusRequestSubType.TLC_Normal,
                };

                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.StatusMessage);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.StageGapRequest);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.EmergencyStatusDataRequest);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SystemAttributesRequest);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.CapacityRequest);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SatCallStatusRequest);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.VitalDataRequest);

                while (!token.Token.IsCancellationRequested)
                {
                    try
                    {
                        // Check if watchlist sites must be updated
                        if (_listSitesFastPolling.Count > 0)
                        {
                            // The site list is rebuilt every round from the watchlist, so a site
                            // removed by a stop command leaves the next request.
                            request.Sites.Clear();
                            lock (_listSitesFastPolling)
                            {
                                foreach (ushort siteId in _listSitesFastPolling)
                                {
                                    request.Sites.Add(new SiteDataTypes
                                    {
                                        SiteId = siteId
                                    });
                                }
                            }

                            //send fast polling signal feedback request to SCATS
                            SendScatsRequest(request);
                        }

                        int tickCount = Environment.TickCount;
                        lastExecution += config.AskSignalFeedbackInterval * 1000;   // convert seconds to milliseconds (backstop field uses seconds)
                        // lastExecution advances by a fixed step, which keeps a steady rate. For
                        // example, with an interval of 2 s and a send taking 300 ms, 1700 ms
                        // remain and the thread sleeps for that time.
                        int timeRemaining = lastExecution - tickCount;

                        // make sure crossing the -max to max really checked for the timeout and not only abort.
                        if ((0 < timeRemaining) && (timeRemaining <= config.AskSignalFeedbackInterval * 1000))
                        {
                            // Thread.Sleep ignores the token, so a stop request is noticed only
                            // after the current sleep, up to one interval later.
                            System.Threading.Thread.Sleep(timeRemaining);
                        }
                        else
                        {
                            lastExecution = tickCount;
                        }
                    }
                    catch (Exception x)
                    {
                        // Unlike the other loops, a failure here is logged and the loop keeps
                        // running instead of ending.
                        Logger.Error("StartSignalFeedbackTask failure: " + x.Message);
                    }
                }
                token.Dispose();
            });
        }
    }
}
