// The start: boots the app on the phone-platform stand-in, prints what it started and runs until
// Enter or Ctrl+C. The data folder is the first argument, else the user's local app data.
using CallaRen.Data;
using CallaRen.Data.Transport;
using CallaRen.Helper;
using CallaRen.Services;
using MauiHost;
using PriraFen.Services;

var dataDirectory = args.Length > 0 ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PriraFen");
PlatformHost.Boot(dataDirectory);
Console.WriteLine($"PriraFen started; data folder: {PlatformHost.DataDirectory}");
Console.WriteLine($"Printer stand-in (WOS) at {PlatformHost.Printer.Address}; file host at {PlatformHost.Files.BaseUrl}");

try
{
    await MemoryStorage.Instance.WaitForDBInitializationAsync();
    Console.WriteLine($"Database ready: {DbSettings.DatabasePath}");
}
catch (Exception ex)
{
    Console.WriteLine($"Database opened at {DbSettings.DatabasePath}; no signed-in user ({ex.GetType().Name})");
}

for (int i = 0; i < 50 && string.IsNullOrEmpty(LocationHelper.Location.Country); i++)
    await Task.Delay(100);
await ChatMessageService.Instance.WaitForHistoryCheckAsync();
Console.WriteLine($"News: {CMSService.Instance.GetNewList().Count} item(s)");
Console.WriteLine($"Chat: {ChatMessageService.Instance.ConnectState}");
Console.WriteLine($"Address: {LocationHelper.Location.IPAddress} ({LocationHelper.Location.City}, {LocationHelper.Location.Country})");
Console.WriteLine("Running; press Enter or Ctrl+C to stop.");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
_ = Task.Run(() => { if (Console.ReadLine() != null) stop.TrySetResult(); });
await stop.Task;
((IWindow)PlatformHost.Window).Stopped();
Serilog.Log.CloseAndFlush();
Console.WriteLine("Stopped.");
