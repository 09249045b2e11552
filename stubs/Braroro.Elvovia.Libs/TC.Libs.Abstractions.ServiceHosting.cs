// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting (not served by
// any registry): hosted services, registered with RegisterService and started by StartServices, and the
// Windows service lifetime (ServiceBase from the package System.ServiceProcess.ServiceController).
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public interface IInitializableService
    {
        void Initialize();
    }

    public interface IStartableService
    {
        void Start(CancellationToken cancellationToken);
    }

    /// <summary>A service the host initializes, starts, and stops when the host's token is cancelled.</summary>
    public abstract class HostedServiceBase : IInitializableService, IStartableService
    {
        public virtual void Initialize()
        {
        }

        public void Start(CancellationToken cancellationToken)
        {
            OnStart();
            cancellationToken.Register(OnStop);
        }

        protected abstract void OnStart();

        protected virtual void OnStop()
        {
        }
    }

    /// <summary>The service run by the Windows service control manager while the hosted services work.</summary>
    public class ServiceBaseLifeTime : ServiceBase
    {
    }

    public static class ServiceHostingExtensions
    {
        /// <summary>Registers the service as a single instance that StartServices starts.</summary>
        public static IDependencyFactory RegisterService<T>(this IDependencyFactory dependencyFactory) where T : HostedServiceBase
        {
            dependencyFactory.Container.RegisterType(typeof(T), typeof(T), null, true);
            dependencyFactory.Container.RegisterFactory(typeof(HostedServiceBase), typeof(T).FullName, r => r.Resolve<T>(), false);
            return dependencyFactory;
        }

        /// <summary>Initializes, then starts, every registered service.</summary>
        public static IDependencyResolver StartServices(this IDependencyResolver resolver, CancellationToken cancellationToken)
        {
            var services = resolver.ResolveAll<HostedServiceBase>().ToList();
            services.ForEach(s => s.Initialize());
            services.ForEach(s => s.Start(cancellationToken));
            return resolver;
        }
    }
}
