/*
 * Entry point that runs the service chassis with the shared dependency factory on a thread-pool
 * task and awaits it.
 */
using System;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.WindowsServiceChassis;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public static class Program
    {
        public static async Task Main()
        {
            await Task.Run(() => ServiceProgram.Main(DependencyFactory.Instance));
        }
    }
}
