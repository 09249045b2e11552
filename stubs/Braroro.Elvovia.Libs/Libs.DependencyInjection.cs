// Stand-in for the in-house framework's Braroro.Elvovia.Libs.DependencyInjection (not served by any
// registry): the dependency factory that a program derives from, and the resolver its services get.
// The container behind it is set by an adapter such as UseDependencyInjectionUnity.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    /// <summary>Resolves registered types; the container registers itself under this interface.</summary>
    public interface IDependencyResolver
    {
        T Resolve<T>();
        T Resolve<T>(string name);
        IEnumerable<T> ResolveAll<T>();
    }

    /// <summary>What a container adapter offers the factory.</summary>
    public interface IDependencyContainer : IDependencyResolver
    {
        void RegisterType(Type from, Type to, string name, bool singleton);
        void RegisterFactory(Type type, string name, Func<IDependencyResolver, object> factory, bool singleton);
    }

    public interface IDependencyFactory
    {
        /// <summary>Set by the container adapter (UseDependencyInjectionUnity).</summary>
        IDependencyContainer Container { get; set; }

        /// <summary>Runs the program's own registrations and hands back the finished resolver.</summary>
        IDependencyResolver Initialize();
    }

    public abstract class DependencyFactoryBase<T> : IDependencyFactory where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();

        public IDependencyContainer Container { get; set; }

        /// <summary>The program's registrations.</summary>
        protected abstract void OnInitialize();

        public IDependencyResolver Initialize()
        {
            if (Container == null)
            {
                throw new InvalidOperationException("No dependency injection container: call a UseDependencyInjection method first");
            }
            OnInitialize();
            return Container;
        }

        public void RegisterType<TFrom, TTo>() where TTo : TFrom => Container.RegisterType(typeof(TFrom), typeof(TTo), null, false);

        public void RegisterType<TFrom, TTo>(string name) where TTo : TFrom => Container.RegisterType(typeof(TFrom), typeof(TTo), name, false);

        public void RegisterTypeAsSingleton<TFrom, TTo>() where TTo : TFrom => Container.RegisterType(typeof(TFrom), typeof(TTo), null, true);

        public void RegisterTypeAsSingleton<TFrom, TTo>(string name) where TTo : TFrom => Container.RegisterType(typeof(TFrom), typeof(TTo), name, true);
    }
}
