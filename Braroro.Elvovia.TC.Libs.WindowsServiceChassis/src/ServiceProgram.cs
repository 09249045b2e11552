using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.DependencyInjection.Unity;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace Braroro.Elvovia.TC.Libs.WindowsServiceChassis
{
    public static class ServiceProgram
    {
        // ManualResetEvent that is used to ensure service does not exit immediatelly after cancel signal
        // so that service exit code may be checked after service finished (to check if it exited normaly or due to 'an error'
        private static readonly ManualResetEvent canExit = new ManualResetEvent(false);

        public static void Main(IDependencyFactory dependencyFactory)
        {
            var cancellation = new CancellationTokenSource();
            var exitCode = 0;

            try
            {
                // A process started by the service control manager has the system directory as its
                // working directory, so that equality is what selects service mode.
                var runAsService = Environment.CurrentDirectory == Environment.SystemDirectory;
                if (runAsService)
                {
                    // Relative paths such as configuration files would otherwise resolve against
                    // the system directory rather than the executable's folder.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
                }

                dependencyFactory
                  //dependency injection
                  .UseDependencyInjectionUnity().UseMicroserviceDefaults()
                  //initialize registered microservice initializers and finish dependency resolver setup
                  .Initialize()
                  //call any IInitializableService.Initialize() and IStartableService.Start()
                  .StartServices(cancellation.Token);

                if (runAsService)
                {
                    // Blocks until the service control manager stops the service.
                    ServiceBase.Run(new ServiceBase[] { new ServiceBaseLifeTime() });
                }
                else
                {
                    // canExit is never set in this file, so console mode waits here until the
                    // process is ended from outside.
                    canExit.WaitOne();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                exitCode = -1;

                // Rethrown after logging, but the finally block still runs and ends the process.
                throw;
            }
            finally
            {
                // cancel any possibly running tasks started by service so graceful exit will happen
                cancellation?.Cancel();
                cancellation?.Dispose();

                // exit here so after Start returns all threads are joined) and exit code is checked:
                // 0 after a normal stop, -1 after an exception
                Environment.Exit(exitCode);
            }
        }
    }
}
