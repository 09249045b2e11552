// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Messaging (not served by any registry):
// the message broker on Redis publish/subscribe. A topic is a channel; a message travels as JSON naming
// its .NET type, so a subscriber gets the typed object back.
using System;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using StackExchange.Redis;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker
    {
        void Send(string topic, object message);

        /// <summary>Hands each message published on the topic, in order, to onMessage as its typed object.</summary>
        void Subscribe(string topic, Action<object> onMessage);
    }

    public class RedisMessageBroker : IMessageBroker
    {
        private readonly IConnectionMultiplexer _redis;
        private readonly IJsonSerializer _serializer;

        public RedisMessageBroker(IConnectionMultiplexer redis, IJsonSerializer serializer)
        {
            _redis = redis;
            _serializer = serializer;
        }

        public void Send(string topic, object message)
        {
            _redis.GetSubscriber().Publish(RedisChannel.Literal(topic), _serializer.Serialize(message));
        }

        public void Subscribe(string topic, Action<object> onMessage)
        {
            // A queue delivers the channel's messages one after another, in the order published.
            var queue = _redis.GetSubscriber().Subscribe(RedisChannel.Literal(topic));
            queue.OnMessage(m =>
            {
                try
                {
                    onMessage(_serializer.Deserialize(m.Message, typeof(object)));
                }
                catch (Exception e)
                {
                    Logger.Error($"Message on {topic} not handled", e);
                }
            });
        }
    }

    public static class MessagingDependencyFactoryExtensions
    {
        public static IDependencyFactory UseMessageBroker(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.Container.RegisterType(typeof(IMessageBroker), typeof(RedisMessageBroker), null, true);
            return dependencyFactory;
        }
    }
}
