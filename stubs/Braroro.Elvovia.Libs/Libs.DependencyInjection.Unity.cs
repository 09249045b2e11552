// Stand-in for the in-house framework's Braroro.Elvovia.Libs.DependencyInjection.Unity (not served by
// any registry): puts a Unity container (NuGet package Unity) behind the dependency factory.
using System;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;

namespace Braroro.Elvovia.Libs.DependencyInjection.Unity
{
    public static class UnityDependencyFactoryExtensions
    {
        public static IDependencyFactory UseDependencyInjectionUnity(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.Container = new UnityDependencyContainer();
            return dependencyFactory;
        }
    }

    public class UnityDependencyContainer : IDependencyContainer
    {
        private readonly IUnityContainer container = new UnityContainer();

        public UnityDependencyContainer()
        {
            container.RegisterInstance<IDependencyResolver>(this);
        }

        public void RegisterType(Type from, Type to, string name, bool singleton)
        {
            container.RegisterType(from, to, name, singleton ? new ContainerControlledLifetimeManager() : null);
        }

        public void RegisterFactory(Type type, string name, Func<IDependencyResolver, object> factory, bool singleton)
        {
            container.RegisterFactory(type, name, (c, t, n) => factory(this), singleton ? new ContainerControlledLifetimeManager() : null);
        }

        public T Resolve<T>() => container.Resolve<T>();

        public T Resolve<T>(string name) => container.Resolve<T>(name);

        public IEnumerable<T> ResolveAll<T>() => container.ResolveAll<T>();
    }
}
