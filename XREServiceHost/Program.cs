/*
 * Starts the host in Windows-service or console mode. It builds an ASP.NET Core web host rooted at
 * the executable's folder, adds a machine-wide JSON settings file and extra loggers, then seeds
 * the database through a scoped XREServiceContext. Seeding runs before the host starts, and a
 * seeding failure is only logged, so startup continues.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using XREService.Logging;
using XREService.Models;

namespace XREServiceHost
{
    public class Program
    {
        public static void Main(string[] args)
        {
            bool isService = true;
            // A debugger or the --console switch selects console mode; any other launch runs as a
            // service.
            if (System.Diagnostics.Debugger.IsAttached || args.Contains("--console"))
            {
                isService = false;
            }

            // A service's working directory is not the install folder, so the content root comes
            // from the executable's own path instead.
            var pathToExe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            var pathToContentRoot = Path.GetDirectoryName(pathToExe);
            // --console is removed so the default builder's command-line configuration never
            // receives it.
            var builderArgs = args.Where(arg => arg != "--console").ToArray();

            var host = WebHost.CreateDefaultBuilder(builderArgs)
                .UseContentRoot(pathToContentRoot)
                .ConfigureAppConfiguration((builderContext, config) =>
                {
                    string pathToAppsettings = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    pathToAppsettings = Path.Combine(pathToAppsettings, "Contoso Media");
                    pathToAppsettings = Path.Combine(pathToAppsettings, "XRE Service");
                    // The file provider behind AddJsonFile needs the directory to exist before it
                    // can watch it. The file itself may be absent because it is optional.
                    Directory.CreateDirectory(pathToAppsettings);
                    pathToAppsettings = Path.Combine(pathToAppsettings, "appsettings.json");
                    config.AddJsonFile(pathToAppsettings, optional: true, reloadOnChange: true);
                })
                .ConfigureLogging((hostingContext, logging) =>
                {
                    logging.AddConfiguration(hostingContext.Configuration.GetSection("Logging"));
                    logging.AddConsole(options => options.IncludeScopes = true);
                    logging.AddDebug();
                    logging.AddXREEventSourceLogger();
                })
                .UseStartup<XREService.Startup>()
                .Build();

            // Resolving the context from a scope ties it to this block, so it is disposed after
            // seeding instead of living as long as the host.
            using (var scope = host.Services.CreateScope())
            {
                var services = scope.ServiceProvider;
                try
                {
                    var context = services.GetRequiredService<XREServiceContext>();
                    DbInitializer.Initialize(context);
                }
                catch (Exception ex)
                {
                    var logger = services.GetRequiredService<ILogger<Program>>();
                    logger.LogError(ex, "An error occurred while seeding the database.");
                }
            }

            if (isService)
            {
                host.RunAsService();
            }
            else
            {
                host.Run();
            }
        }
    }
}
