// The phone-platform stand-in: it installs what the phone would supply (Essentials, dispatcher,
// platform application, a window with a MauiContext), starts the loopback stand-ins and boots the
// app through MauiProgram.CreateMauiApp(), as Program, the tests and the PelteLix example do.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using WCloud.Client.Chat;

namespace MauiHost;

public static class PlatformHost
{
    private static readonly object gate = new();
    private static HostShare share;

    public static MauiApp App { get; private set; }
    public static Window Window { get; private set; }
    public static string DataDirectory { get; private set; }
    public static FileHost Files { get; private set; }
    public static WosPrinterServer Printer { get; private set; }
    public static List<ShareRequestBase> Shares => share.Requests;

    /// <summary>
    /// Starts the platform and the app once; later calls return the same app. Without a folder
    /// the data goes to a new temporary one. The chat-server stand-in keeps its records beside it.
    /// </summary>
    public static MauiApp Boot(string dataDirectory = null)
    {
        lock (gate)
        {
            if (App != null) return App;

            DataDirectory = Directory.CreateDirectory(dataDirectory
                ?? Path.Combine(Path.GetTempPath(), "prirafen-" + Guid.NewGuid().ToString("N"))).FullName;
            share = new HostShare(DataDirectory);
            ChatServer.Folder = Path.TrimEndingDirectorySeparator(DataDirectory) + ".chat-server";
            Install(typeof(FileSystem), new HostFileSystem(DataDirectory));
            Install(typeof(SecureStorage), new HostSecureStorage(DataDirectory));
            Install(typeof(DeviceInfo), new HostDeviceInfo());
            Install(typeof(DeviceDisplay), new HostDeviceDisplay());
            Install(typeof(AppInfo), new HostAppInfo());
            Install(typeof(Share), share);
            DispatcherProvider.SetCurrent(new HostDispatcherProvider());

            Files = new FileHost();
            Printer = WosPrinterServer.Start();
            LookupServer.Start();

            var app = CallaRen.MauiProgram.CreateMauiApp();
            var platform = new HostPlatformApplication(app.Services);
            IPlatformApplication.Current = platform;

            var context = new MauiContext(app.Services.CreateScope().ServiceProvider);
            Window = (Window)platform.Application.CreateWindow(new ActivationState(context));
            Window.Handler = new HostWindowHandler(context);
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
            App = app;
            return App;
        }
    }

    /// <summary>MAUI takes platform implementations through its internal SetCurrent/SetDefault.</summary>
    private static void Install(Type essentials, object implementation)
    {
        var setter = essentials.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => (m.Name == "SetCurrent" || m.Name == "SetDefault") && m.GetParameters().Length == 1);
        setter.Invoke(null, new[] { implementation });
    }
}

class HostPlatformApplication : IPlatformApplication
{
    public HostPlatformApplication(IServiceProvider services)
    {
        Services = services;
        Application = services.GetRequiredService<IApplication>();
    }

    public IServiceProvider Services { get; }
    public IApplication Application { get; }
}

/// <summary>The window's handler: no native view, only the MauiContext its elements look up.</summary>
class HostWindowHandler : IElementHandler
{
    public HostWindowHandler(IMauiContext context) => MauiContext = context;

    public object PlatformView => null;
    public IElement VirtualView { get; private set; }
    public IMauiContext MauiContext { get; private set; }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}
