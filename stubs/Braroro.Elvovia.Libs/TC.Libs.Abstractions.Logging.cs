// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.Logging (not served by any
// registry): the static Logger hands every call to Serilog's static logger (set up by UseSerilog);
// FileLogger appends lines to one file per log name.
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        // The message is passed as a property, so braces in it (JSON, for one) are printed as they are.
        private const string Template = "{Message:l}";

        public static void Trace(string message) => Log.Verbose(Template, message);
        public static void Debug(string message) => Log.Debug(Template, message);
        public static void Info(string message) => Log.Information(Template, message);
        public static void Warn(string message) => Log.Warning(Template, message);
        public static void Warn(string message, Exception exception) => Log.Warning(exception, Template, message);
        /// <summary>A warning with the name of the part that raises it.</summary>
        public static void Warn(string message, string source) => Log.Warning("{Source}: {Message:l}", source, message);
        public static void Error(string message) => Log.Error(Template, message);
        public static void Error(string message, Exception exception) => Log.Error(exception, Template, message);
        public static void Error(Exception exception) => Log.Error(exception, Template, exception.Message);
    }

    /// <summary>Appends time-stamped lines to the file &lt;Folder&gt;/&lt;logName&gt;.log.</summary>
    public static class FileLogger
    {
        private static readonly Dictionary<string, object> _locks = new Dictionary<string, object>();

        /// <summary>The folder of the files; UseSerilog sets it from the settings.</summary>
        public static string Folder { get; set; } = "Log";

        public static void Write(string message, string logName)
        {
            object fileLock;
            lock (_locks)
            {
                if (!_locks.TryGetValue(logName, out fileLock))
                {
                    _locks[logName] = fileLock = new object();
                }
            }

            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(Path.Combine(Folder, logName + ".log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"File log {logName} not written: {e.Message}");
            }
        }
    }
}
