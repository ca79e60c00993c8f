// Part of the phone-platform stand-in: the MAUI Essentials that a phone supplies (file system,
// secure storage, device and display, app info, share), here backed by one data folder.
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace MauiHost;

class HostFileSystem : IFileSystem
{
    public HostFileSystem(string dataDirectory)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataDirectory, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;
    }

    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename)
        => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename)
        => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Keys and values in a JSON file of the data folder.</summary>
class HostSecureStorage : ISecureStorage
{
    private readonly string path;
    private readonly object gate = new();

    public HostSecureStorage(string dataDirectory) => path = Path.Combine(dataDirectory, "secure-storage.json");

    private Dictionary<string, string> Read()
        => File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

    private void Write(Dictionary<string, string> values) => File.WriteAllText(path, JsonSerializer.Serialize(values));

    public Task<string> GetAsync(string key)
    {
        lock (gate) return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        // A phone's secure storage refuses a null value.
        ArgumentNullException.ThrowIfNull(value);
        lock (gate)
        {
            var values = Read();
            values[key] = value;
            Write(values);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (gate)
        {
            var values = Read();
            var removed = values.Remove(key);
            Write(values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (gate) Write(new());
    }
}

class HostDeviceInfo : IDeviceInfo
{
    public string Model => "MauiHost";
    public string Manufacturer => "MauiHost";
    public string Name => Environment.MachineName;
    public string VersionString => Version.ToString();
    public Version Version => new(14, 0);
    /// <summary>
    /// Always Android 14, whatever the host OS, unlike MAUI, which reports the running device;
    /// CMSHelper.PlatformMatched compares news items against "Android".
    /// </summary>
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

class HostDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    /// <summary>
    /// A fixed 1080 by 2400 display at density 2.75, where MAUI reports the real screen.
    /// </summary>
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
    /// <summary>
    /// Handlers are dropped, so this event never fires, while MAUI raises it when the display
    /// changes, such as on rotation.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

class HostAppInfo : IAppInfo
{
    private static readonly System.Reflection.AssemblyName app = typeof(CallaRen.MauiProgram).Assembly.GetName();
    public string PackageName => "com.example.prirafen";
    public string Name => app.Name;
    public string VersionString => Version.ToString(3);
    public Version Version => app.Version;
    public string BuildString => Version.Build.ToString();
    /// <summary>
    /// Does nothing here; MAUI opens the app's system settings page.
    /// </summary>
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>Records each share request; a shared file is copied into the data folder's "shared".</summary>
class HostShare : IShare
{
    private readonly string folder;
    public HostShare(string dataDirectory) => folder = Path.Combine(dataDirectory, "shared");
    public List<ShareRequestBase> Requests { get; } = new();

    public Task RequestAsync(ShareTextRequest request)
    {
        Requests.Add(request);
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request)
    {
        Directory.CreateDirectory(folder);
        File.Copy(request.File.FullPath, Path.Combine(folder, request.File.FileName), true);
        Requests.Add(request);
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        Directory.CreateDirectory(folder);
        foreach (var file in request.Files)
            File.Copy(file.FullPath, Path.Combine(folder, file.FileName), true);
        Requests.Add(request);
        return Task.CompletedTask;
    }
}
