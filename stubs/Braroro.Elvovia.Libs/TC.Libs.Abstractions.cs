// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions (not served by any registry):
// only the members the project calls.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    /// <summary>The time source of the framework: the local clock.</summary>
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }

    /// <summary>Raised when a value breaks a rule of the data it belongs to.</summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
