/*
 * Boots the app host and checks that each service resolved through ServiceHelper is its class's
 * singleton and that the main page is set up. It also checks that the database file is created
 * under the platform data directory.
 */
using CallaRen.Data;
using CallaRen.Data.Transport;
using CallaRen.Helper;
using CallaRen.Services;
using PriraFen.Services;

namespace PriraFen.Tests;

public class StartTests
{
    [Fact]
    public async Task AppStartsWithItsServicesAndDatabase()
    {
        PlatformHost.Boot();

        Assert.Same(LogService.Instance, ServiceHelper.GetService<LogService>());
        Assert.Same(MemoryStorage.Instance, ServiceHelper.GetService<MemoryStorage>());
        Assert.Same(ChatMessageService.Instance, ServiceHelper.GetService<ChatMessageService>());
        Assert.Same(CMSService.Instance, ServiceHelper.GetService<CMSService>());
        Assert.IsType<RestService>(IRestService.Instance);
        Assert.IsType<ContentPage>(PlatformHost.Window.Page);
        // The database is created asynchronously, so the file check below is valid only after this
        // wait.
        await MemoryStorage.Instance.WaitForDBInitializationAsync();
        Assert.True(File.Exists(DbSettings.DatabasePath));
        Assert.StartsWith(PlatformHost.DataDirectory, DbSettings.DatabasePath);
    }
}
