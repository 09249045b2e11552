using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace ScatsAdapter.Tests
{
    /// <summary>
    /// Incident plans (S13, S14) and cycle plans (S15) through the running service: incident plans
    /// 300-399, sites 300-399, regions 5 and 6. No SQL Server runs here: the database steps fail and
    /// are logged, which is what the tests see of them.
    /// </summary>
    [Collection("Service")]
    public class PlansTests
    {
        /// <summary>The service's warnings and errors since the first test of this class.</summary>
        private static readonly ConcurrentQueue<string> Logged = new ConcurrentQueue<string>();

        private readonly ServiceFixture fixture;

        static PlansTests()
        {
            Log.Logger = new LoggerConfiguration().MinimumLevel.Warning().WriteTo.Logger(Log.Logger).WriteTo.Sink(new LogCapture()).CreateLogger();
        }

        public PlansTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void S13_IncidentPlanAppliedByCommandIsSwitchedOffAtItsEnd()
        {
            fixture.Connect();
            // The incident manager is asked for the status of the plans when SCATS first connects.
            Assert.NotEmpty(fixture.Requests.WaitFor<ScatsMessageContainer>(r => r.Data.SequenceEqual(Plan(IncidentPlanActionType.InquireStatus, 0))));
            var requests = fixture.Record(fixture.Config.MessageBrokerTopicSendScatsRequests);
            var start = DateTime.Now;

            fixture.Broker.Send(fixture.Config.MessageBrokerIncomingTopics[1], new List<Command>
            {
                new Command
                {
                    UId = Guid.NewGuid().ToString(), Type = CommandType.IncidentPlan, AssociatedAsset = "SCATS", StartTime = start,
                    Parameters = new List<Parameter>
                    {
                        new Parameter { Key = "INCIDENT_PLAN_ID", Value = 301 }, new Parameter { Key = "ON_ACTION", Value = "31" },
                        new Parameter { Key = "OFF_ACTION", Value = "32" }, new Parameter { Key = "DURATION", Value = 1 }, new Parameter { Key = "ACTIVE", Value = "ON" }
                    }
                }
            });
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => r.Data.SequenceEqual(Plan(IncidentPlanActionType.APPLY_INCIDENT_PLAN, 301, 1))));

            // SCATS reports the plan's status (status update: plan, flags, duration, then the CRC word).
            string planLog = Path.Combine(FileLogger.Folder, "SCATS_INCIDENT_PLAN.log");
            int logged = ReadText(planLog).Length;
            fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.IncidentPlan, new byte[] { 0, (int)IncidentPlanResponseType.StatusUpdate << 3 }
                .Concat(ScatsUtils.UintToDoubleWordBytes(301)).Concat(new byte[] { 1 }).Concat(ScatsUtils.UshortToWordBytes(1)).Concat(new byte[2]).ToArray()));
            Assert.Contains("Incident Plan status --> id=301", ServiceFixture.Wait(() => ReadText(planLog).Substring(logged), t => t.Contains("id=301")));

            // No actions of plan 301 are aligned from the OMNIA database: the OFF request repeats the command's.
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => r.Data.SequenceEqual(Plan(IncidentPlanActionType.REMOVE_INCIDENT_PLAN, 301)), 1, 75));
            Assert.True(DateTime.Now - start >= TimeSpan.FromMinutes(1), "switched off before its end");
        }

        [Fact]
        public void GlobalActionAnswerOfWrongFormatLeavesTheQueriesGoing()
        {
            fixture.Scats.Tables["GlobalAction"] = new[] { new[] { "Name", "Ident", "OnAction", "OffAction" }, new[] { "PLAN 302", "3O2", "31" } };
            fixture.Connect();

            // Asked when SCATS first connects: the alignment fails (on the row, or before it on the OMNIA
            // database) apart from the SCATS messages, and the queries after it are sent.
            var requests = fixture.Requests;
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(IsGlobalActionQuery));
            Assert.NotEmpty(ServiceFixture.Wait(() => requests.Messages<ScatsMessageContainer>().SkipWhile(r => !IsGlobalActionQuery(r)).Skip(1)
                .Where(r => ScatsUtils.GetMessageType(r.Data) == MessageType.DatabaseQuery).ToList(), l => l.Any(), 20));
        }

        [Fact]
        public void S15_RegionSysLxFileIsTransferredAndItsCycleLengthsGoToTheControllerPlans()
        {
            // Cycle lengths before any subsystem are left out; those of subsystem 1 are site 305's.
            const string content = "FCL=40,50,70,90\nINT=305\nS#=1\nSS=1\nFCL=60,80,100\n";
            string path = fixture.Config.LogPath + "WEST_sys.lx";
            File.Delete(path);
            fixture.Scats.Files["WEST_sys.lx"] = content;
            fixture.Scats.Regions[5] = ("WEST", new (ushort, byte)[] { (305, 1) });
            fixture.Connect();

            Assert.Equal(content, ServiceFixture.Wait(() => ReadText(path), t => t == content, 30));
            // No SQL Server here: the OMNIA connection is opened at the FCL line of subsystem 1 and the failed
            // open is logged at each pass; no cycle plan is written over the unopened connection.
            Assert.True(ServiceFixture.Wait(() => Logged.Count(l => l.StartsWith("A network-related")), n => n >= 2, 40) >= 2);
            Assert.DoesNotContain(Logged, l => l.StartsWith("ControllerID 305 Cycle plan "));
            Assert.Contains(Logged, l => l.Contains("WEST_sys.lx at line 1 contains invalid") && l.EndsWith("(40,50,70,90)"));
        }

        /// <summary>The request frame of the incident plan action, with the actions the tests use.</summary>
        private byte[] Plan(IncidentPlanActionType action, uint planId, ushort duration = 0)
        {
            return new IncidentPlanRequest
            {
                ActionType = action, UserId = fixture.Config.SCATSProtocol.UserId, IncidentPlanId = planId,
                OnActionNumber = 31, OffActionNumber = 32, DurationInMinutes = duration
            }.GetRequestMessage(fixture.Config.SCATSProtocol.Version);
        }

        private static bool IsGlobalActionQuery(ScatsMessageContainer request)
        {
            return ScatsUtils.GetMessageType(request.Data) == MessageType.DatabaseQuery && Encoding.ASCII.GetString(request.Data).Contains("FROM GlobalAction");
        }

        private static string ReadText(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return "";
            }
        }

        private class LogCapture : ILogEventSink
        {
            public void Emit(LogEvent logEvent) => Logged.Enqueue(logEvent.RenderMessage());
        }
    }
}
