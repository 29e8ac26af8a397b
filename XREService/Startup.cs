/*
 * Registers the SQLite Entity Framework context, a memory cache and four singletons shared for the
 * host's life: the task queue, watch provider, watch manager and unhandled-file store. It also
 * adds two hosted services started with the host and controllers using Newtonsoft.Json; Configure
 * then builds the request pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using XREService.Controllers;
using XREService.Models;
using XREService.Services;
using XREService.Watch;
using XREWatchLib;

namespace XREService
{
    /// <summary>
    /// Joins the service together for the host: the database, the watch engine and its callbacks,
    /// the background services and the HTTP API.
    /// </summary>
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // The connection string is looked up under the context's class name.
            services.AddDbContext<XREServiceContext>(options => options.UseSqlite(Configuration.GetConnectionString(nameof(XREServiceContext))));
            services.AddMemoryCache();
            services.AddSingleton<IBackgroundTaskQueue, BackgroundTaskQueue>();
            services.AddSingleton<IXREWatchProvider, XREWatchLoaderProvider>();
            services.AddSingleton<IXREWatchManager, XREWatchManager>();
            services.AddSingleton<IWatchFolderUnhandledFiles, XREUnhandledFile>();
            services.AddHostedService<XREWatchService>();
            services.AddHostedService<JobObserverService>();
            services.AddControllers().AddNewtonsoftJson();
        }

        public void Configure(IApplicationBuilder app)
        {
            // Added first, so it wraps routing and every controller action that runs after it.
            app.UseMiddleware<ErrorHandlingMiddleware>();
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
