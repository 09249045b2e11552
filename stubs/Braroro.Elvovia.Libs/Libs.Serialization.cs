// Stand-in for the in-house framework's Braroro.Elvovia.Libs.Serialization (not served by any registry):
// the JSON serializer the broker and the status map use (UseJsonNewtonsoft registers Newtonsoft's).
using System;
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.Libs.Serialization
{
    public interface IJsonSerializer
    {
        /// <summary>The JSON of the value, naming its .NET type so that Deserialize gives it back.</summary>
        string Serialize(object value);

        /// <summary>The object of the JSON: of the type the JSON names, else of the given type.</summary>
        object Deserialize(string json, Type type);
    }

    public static class SerializationDependencyFactoryExtensions
    {
        /// <summary>Registers nothing the project calls.</summary>
        public static IDependencyFactory UseProtocolSerializer(this IDependencyFactory dependencyFactory) => dependencyFactory;

        /// <summary>Registers nothing the project calls (the serializer comes from UseJsonNewtonsoft).</summary>
        public static IDependencyFactory UseSerialization(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}
