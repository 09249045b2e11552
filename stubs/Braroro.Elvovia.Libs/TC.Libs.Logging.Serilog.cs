// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Logging.Serilog (not served by any
// registry): sets up Serilog (console sink) for Logger, with the level and the FileLogger folder from the
// "Logging" section of the settings.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Config.Json;
using global::Serilog;
using global::Serilog.Events;

namespace Braroro.Elvovia.TC.Libs.Logging.Serilog
{
    public class LoggingConfig
    {
        /// <summary>A Serilog level name: Verbose, Debug, Information, Warning, Error or Fatal.</summary>
        public LogEventLevel MinimumLevel { get; set; } = LogEventLevel.Information;

        /// <summary>The folder of FileLogger's files.</summary>
        public string FileLoggerPath { get; set; } = "Log";
    }

    public static class SerilogDependencyFactoryExtensions
    {
        public static IDependencyFactory UseSerilog(this IDependencyFactory dependencyFactory)
        {
            var config = JsonConfigAdapter.Default.GetSection<LoggingConfig>("Logging");
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(config.MinimumLevel)
                .WriteTo.Console()
                .CreateLogger();
            FileLogger.Folder = config.FileLoggerPath;
            return dependencyFactory;
        }
    }
}
