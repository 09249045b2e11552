// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.Config (not served by any
// registry): settings classes bound from the section their [ConfigSection] names.
using System;
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    /// <summary>Names the settings section a configuration class is bound from.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A source of settings sections, registered by a configuration adapter (UseJsonConfigAdapter).</summary>
    public interface IConfigAdapter
    {
        /// <summary>The section bound to a new instance of the type; a missing section gives the type's defaults.</summary>
        object GetSection(string name, Type type);
    }

    public static class ConfigDependencyFactoryExtensions
    {
        /// <summary>
        /// Registers TInterface as one TConfig instance bound from the section named by TConfig's
        /// [ConfigSection] (its class name when it has none).
        /// </summary>
        public static IDependencyFactory RegisterConfig<TInterface, TConfig>(this IDependencyFactory dependencyFactory) where TConfig : TInterface
        {
            var section = typeof(TConfig).GetCustomAttribute<ConfigSectionAttribute>()?.Name ?? typeof(TConfig).Name;
            dependencyFactory.Container.RegisterFactory(typeof(TInterface), null,
                r => r.Resolve<IConfigAdapter>().GetSection(section, typeof(TConfig)), true);
            return dependencyFactory;
        }
    }
}
