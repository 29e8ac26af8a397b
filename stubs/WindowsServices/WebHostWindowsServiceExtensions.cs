// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices (not served here). There is no Windows
// service manager on this machine, so RunAsService runs the host until it is stopped.
using Microsoft.AspNetCore.Hosting;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
