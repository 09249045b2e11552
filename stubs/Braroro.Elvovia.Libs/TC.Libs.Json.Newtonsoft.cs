// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Json.Newtonsoft (not served by any
// registry): IJsonSerializer on Newtonsoft.Json, naming .NET types with TypeNameHandling.Auto.
using System;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Json.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
        };

        // Serialized as an object, so "$type" names the value's own type at the top as well.
        public string Serialize(object value) => JsonConvert.SerializeObject(value, typeof(object), Settings);

        public object Deserialize(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);
    }

    public static class NewtonsoftDependencyFactoryExtensions
    {
        public static IDependencyFactory UseJsonNewtonsoft(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.Container.RegisterType(typeof(IJsonSerializer), typeof(NewtonsoftJsonSerializer), null, true);
            return dependencyFactory;
        }
    }
}
