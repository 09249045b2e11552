// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.Logging (not served by any
// registry): the static Logger hands every call to Serilog's static logger.
using System;
using Serilog;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Trace(string message) => Log.Verbose(message);
        public static void Debug(string message) => Log.Debug(message);
        public static void Info(string message) => Log.Information(message);
        public static void Warn(string message) => Log.Warning(message);
        public static void Warn(string message, Exception exception) => Log.Warning(exception, message);
        public static void Error(string message) => Log.Error(message);
        public static void Error(string message, Exception exception) => Log.Error(exception, message);
        public static void Error(Exception exception) => Log.Error(exception, exception.Message);
    }
}
