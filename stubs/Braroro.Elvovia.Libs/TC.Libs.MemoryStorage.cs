// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.MemoryStorage (not served by any
// registry). The project registers a MemoryEntityStarter for assets ("Preload status") and calls none of
// its members; the status map here reads Redis at each call, so there is nothing to preload.
using Braroro.Elvovia.Libs.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.MemoryStorage
{
    public interface IMemoryEntityStarter
    {
    }

    public class MemoryEntityStarter<T> : IMemoryEntityStarter
    {
    }

    public static class MemoryStorageDependencyFactoryExtensions
    {
        /// <summary>Registers nothing the project calls.</summary>
        public static IDependencyFactory UseMemoryStorage(this IDependencyFactory dependencyFactory) => dependencyFactory;
    }
}
