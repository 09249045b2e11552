using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.DependencyInjection.Unity;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.WindowsServiceChassis;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib;
using Braroro.Elvovia.TC.Omnia.ScatsMessageLib.Parser;
using StackExchange.Redis;
using Xunit;

namespace ScatsAdapter.Tests
{
    /// <summary>
    /// The service started once for the whole run, as the program starts it (without the chassis's
    /// blocking wait and exit), against the redis-server at 127.0.0.1:6379, with the settings of the
    /// tests' appsettings.json.
    /// </summary>
    public class ServiceFixture
    {
        private readonly ConcurrentDictionary<string, List<object>> _received = new ConcurrentDictionary<string, List<object>>();

        public ServiceFixture()
        {
            // The token is never cancelled: the service's stop kills its process.
            Resolver = DependencyFactory.Instance
                .UseDependencyInjectionUnity().UseMicroserviceDefaults()
                .Initialize()
                .StartServices(new CancellationTokenSource().Token);
            // The status map starts empty: each test writes the assets it needs.
            Resolver.Resolve<IConnectionMultiplexer>().GetDatabase().KeyDelete("Asset");
            Config = Resolver.Resolve<IScatsAdapterConfig>();
            Broker = Resolver.Resolve<IMessageBroker>();
            // No request goes out before the first SCATS frame, so this sees every request of the run.
            Requests = Record(Config.MessageBrokerTopicSendScatsRequests);
            Scats = new ScatsResponder(this);
        }

        public IDependencyResolver Resolver { get; }

        public IScatsAdapterConfig Config { get; }

        public IMessageBroker Broker { get; }

        /// <summary>The request frames sent to the proxy since the service started.</summary>
        public TopicRecorder Requests { get; }

        /// <summary>Answers the adapter's region and database queries from the data tests set.</summary>
        public ScatsResponder Scats { get; }

        /// <summary>Publishes a SCATS frame as the proxy does.</summary>
        public void PublishFrame(byte[] frame, string topic = null)
        {
            Broker.Send(topic ?? Config.MessageBrokerIncomingTopics[0], new ScatsMessageContainer { Data = frame });
        }

        /// <summary>Connects the proxy (if no test has yet): a SCATS frame, then its first request.</summary>
        public void Connect()
        {
            PublishFrame(ScatsUtils.GetMessageBytes(MessageType.WatchDog));
            Assert.NotEmpty(Requests.WaitFor<ScatsMessageContainer>(r => true));
        }

        /// <summary>Reads until done holds or the time is up, and returns the last value read.</summary>
        public static T Wait<T>(Func<T> read, Func<T, bool> done, int timeoutSeconds = 15)
        {
            var until = DateTime.Now.AddSeconds(timeoutSeconds);
            T value;
            while (!done(value = read()) && DateTime.Now < until)
            {
                Thread.Sleep(100);
            }
            return value;
        }

        /// <summary>Starts recording the messages published on the topic from now on.</summary>
        public TopicRecorder Record(string topic)
        {
            var messages = _received.GetOrAdd(topic, t =>
            {
                var list = new List<object>();
                Broker.Subscribe(t, m => { lock (list) { list.Add(m); } });
                return list;
            });
            lock (messages)
            {
                return new TopicRecorder(messages, messages.Count);
            }
        }
    }

    public class TopicRecorder
    {
        private readonly List<object> _messages;
        private readonly int _start;

        public TopicRecorder(List<object> messages, int start)
        {
            _messages = messages;
            _start = start;
        }

        /// <summary>The messages of type T recorded so far.</summary>
        public List<T> Messages<T>()
        {
            lock (_messages)
            {
                return _messages.Skip(_start).OfType<T>().ToList();
            }
        }

        /// <summary>Waits until count recorded messages of type T match, and returns them (fewer on timeout).</summary>
        public List<T> WaitFor<T>(Func<T, bool> match, int count = 1, int timeoutSeconds = 10)
        {
            var until = DateTime.Now.AddSeconds(timeoutSeconds);
            List<T> found;
            while ((found = Messages<T>().Where(match).ToList()).Count < count && DateTime.Now < until)
            {
                Thread.Sleep(100);
            }
            return found;
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
