/*
 * Tests that the started service subscribes to each configured incoming topic, and that a first
 * SCATS frame starts its periodic requests. Both share the one running service through the
 * collection fixture.
 */
using Braroro.Elvovia.TC.Omnia.ScatsAdapter;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using StackExchange.Redis;
using Xunit;

namespace ScatsAdapter.Tests
{
    [Collection("Service")]
    public class StartTests
    {
        private readonly ServiceFixture fixture;

        public StartTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void S1_StartedServiceListensOnEachIncomingTopic()
        {
            var server = fixture.Resolver.Resolve<IConnectionMultiplexer>().GetDatabase();
            foreach (var topic in fixture.Config.MessageBrokerIncomingTopics)
            {
                // Redis answers PUBSUB NUMSUB with channel name then subscriber count, so reply[1]
                // is this topic's count.
                var reply = (RedisResult[])server.Execute("PUBSUB", "NUMSUB", topic);
                Assert.True((long)reply[1] > 0, "no subscriber on " + topic);
            }
        }

        [Fact]
        public void S2_FirstScatsFrameStartsThePeriodicRequests()
        {
            // Other tests may have connected the proxy already: the requests are recorded from the start.
            var requests = fixture.Requests;

            // A watchdog frame serves as the first SCATS frame; if the link is already up, it
            // changes nothing.
            fixture.PublishFrame(ScatsUtils.GetMessageBytes(MessageType.WatchDog));

            // Two DateTime requests within the 10 s wait show they repeat. WaitFor returns fewer
            // matches on timeout, so the count is checked rather than just non-empty.
            Assert.True(requests.WaitFor<ScatsMessageContainer>(r => ScatsUtils.GetMessageType(r.Data) == MessageType.DateTime, 2).Count >= 2);
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => ScatsUtils.GetMessageType(r.Data) == MessageType.SubsystemStatus));
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => ScatsUtils.GetMessageType(r.Data) == MessageType.SiteStatus));
            // Asked every 120 s, the first time as soon as the link is up.
            Assert.NotEmpty(requests.WaitFor<ScatsMessageContainer>(r => ScatsUtils.GetMessageType(r.Data) == MessageType.DetectorCount));
        }
    }
}
