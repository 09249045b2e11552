// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Config.Json (not served by any registry):
// settings read with Newtonsoft.Json from appsettings.json beside the program.
using System;
using System.IO;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.TC.Libs.Config.Json
{
    /// <summary>The top-level sections of appsettings.json in the program's folder.</summary>
    public class JsonConfigAdapter : IConfigAdapter
    {
        private static readonly Lazy<JsonConfigAdapter> _default =
            new Lazy<JsonConfigAdapter>(() => new JsonConfigAdapter(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));

        private readonly JObject _root;

        public JsonConfigAdapter(string path)
        {
            _root = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public static JsonConfigAdapter Default => _default.Value;

        public object GetSection(string name, Type type)
        {
            return _root[name]?.ToObject(type) ?? Activator.CreateInstance(type);
        }

        public T GetSection<T>(string name) => (T)GetSection(name, typeof(T));
    }

    public static class JsonConfigDependencyFactoryExtensions
    {
        public static IDependencyFactory UseJsonConfigAdapter(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.Container.RegisterFactory(typeof(IConfigAdapter), null, r => JsonConfigAdapter.Default, true);
            return dependencyFactory;
        }
    }
}
