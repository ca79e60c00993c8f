/*
 * Packs the app's logs folder into a single zip in the cache directory and hands that file to the
 * platform share sheet.
 */
using Serilog;
using System.IO.Compression;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace CallaRen.Helper;

public static class SerilogHelper
{
    // 仅返回 ZIP 路径，方便上层在合适时机再调用分享（避免连载时果断拉起分享）
    public static string ZipedLogsPath()
    {
        try
        {
            var logsRootPath = Path.Combine(FileSystem.AppDataDirectory, "logs");
            var zipTmp = Path.Combine(FileSystem.CacheDirectory, "logs.zip");
            // CreateFromDirectory throws if the target already exists, so the previous archive is
            // removed first.
            if (File.Exists(zipTmp)) File.Delete(zipTmp);
            // includeBaseDirectory is false, so entries sit at the archive root without an
            // enclosing "logs" folder.
            System.IO.Compression.ZipFile.CreateFromDirectory(logsRootPath, zipTmp, CompressionLevel.Fastest, false);
            return zipTmp;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to zip logs");
            // An empty string signals failure; ShareLogsAsync checks for it.
            return string.Empty;
        }
    }

    // 若仍需直接方式，可提供显式异步方法
    public static async Task ShareLogsAsync()
    {
        var zipPath = ZipedLogsPath();
        if (string.IsNullOrEmpty(zipPath) || !File.Exists(zipPath))
        {
            Log.Error("No logs to share or failed to create zip file.");
            return;
        }
        await Share.Default.RequestAsync(new ShareFileRequest
        {
            Title = "PriraFen Logs",
            File = new ShareFile(zipPath)
        });
        Log.Information("User shared logs: {Zip}", zipPath);
    }
}
