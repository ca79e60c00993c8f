/*
 * Sets up the global Serilog logger first, so the startup line already goes to the file, then
 * creates the services itself and registers those objects, so the container returns these same
 * instances instead of building its own.
 */
using CallaRen.Data;
using CallaRen.Helper;
using CallaRen.Services;
using PriraFen.Services;
using Serilog;

namespace CallaRen
{
    public static class MauiProgram
    {
        /// <summary>
        /// Builds the app: Serilog under AppDataDirectory/logs, the app's services created once and
        /// registered as singletons, and the address lookup started.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            // Serilog puts the day into the file name after "log-", so a new file starts each day.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(FileSystem.AppDataDirectory, "logs", "log-.txt"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            Log.Information("PriraFen {Version} starting", AppInfo.VersionString);

            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();

            var logService = new LogService();
            var storage = MemoryStorage.Instance;
            var chatService = new ChatMessageService();
            var cmsService = new CMSService();
            // Set before registering, so the static Instance and the container give out the same
            // object.
            IRestService.Instance = new RestService();
            LocationHelper.UpdateLocation();

            builder.Services.AddSingleton(logService);
            builder.Services.AddSingleton(storage);
            builder.Services.AddSingleton(chatService);
            builder.Services.AddSingleton(cmsService);
            builder.Services.AddSingleton(IRestService.Instance);
            return builder.Build();
        }
    }
}
