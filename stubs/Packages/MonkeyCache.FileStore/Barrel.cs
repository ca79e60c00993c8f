// Stand-in for MonkeyCache.FileStore (package not to be had here): a small file cache. Each entry
// is one file, named after its key, in a folder named after Barrel.ApplicationId under the app's
// cache directory; the file holds the entry's expiry and its data as JSON.
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore;

public class Barrel
{
    private static Barrel current;

    public static string ApplicationId { get; set; }

    public static Barrel Current
    {
        get
        {
            if (string.IsNullOrEmpty(ApplicationId))
                throw new InvalidOperationException("Barrel.ApplicationId must be set first");
            if (current == null || current.applicationId != ApplicationId)
                current = new Barrel(ApplicationId);
            return current;
        }
    }

    private readonly string applicationId;
    private readonly string folder;
    private readonly object gate = new();

    private Barrel(string applicationId)
    {
        this.applicationId = applicationId;
        folder = Path.Combine(FileSystem.CacheDirectory, applicationId);
        Directory.CreateDirectory(folder);
    }

    private class Entry
    {
        public DateTime ExpiresUtc { get; set; }
        public string Data { get; set; }
    }

    private string PathOf(string key) => Path.Combine(folder, Uri.EscapeDataString(key));

    private Entry Read(string key)
    {
        lock (gate)
        {
            var path = PathOf(key);
            return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
        }
    }

    public void Add<T>(string key, T data, TimeSpan expireIn)
    {
        var entry = new Entry { ExpiresUtc = DateTime.UtcNow + expireIn, Data = JsonConvert.SerializeObject(data) };
        lock (gate) File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
    }

    /// <summary>The stored data whether or not it has expired; default when the key is absent.</summary>
    public T Get<T>(string key)
    {
        var entry = Read(key);
        return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Data);
    }

    public bool Exists(string key)
    {
        lock (gate) return File.Exists(PathOf(key));
    }

    /// <summary>An absent key counts as expired.</summary>
    public bool IsExpired(string key)
    {
        var entry = Read(key);
        return entry == null || entry.ExpiresUtc <= DateTime.UtcNow;
    }

    public void Empty(params string[] key)
    {
        lock (gate)
            foreach (var k in key)
                File.Delete(PathOf(k));
    }

    public void EmptyAll()
    {
        lock (gate)
            foreach (var file in Directory.GetFiles(folder))
                File.Delete(file);
    }
}
