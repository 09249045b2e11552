// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions (not served by any registry):
// only the members the project calls.
using System;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    /// <summary>The time source of the framework: the local clock.</summary>
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }

    /// <summary>New unique ids for requests and other messages.</summary>
    public static class UidGenerator
    {
        public static string New => Guid.NewGuid().ToString();
    }

    /// <summary>Raised when a value breaks a rule of the data it belongs to.</summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }

    public static class AbstractionsDependencyFactoryExtensions
    {
        /// <summary>Registers the framework's basic services (here the crypter).</summary>
        public static IDependencyFactory UseAbstractions(this IDependencyFactory dependencyFactory)
        {
            dependencyFactory.Container.RegisterType(typeof(ICrypter), typeof(Crypter), null, true);
            return dependencyFactory;
        }
    }
}
