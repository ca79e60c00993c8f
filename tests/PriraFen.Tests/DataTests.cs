/*
 * Tests the app's local storage: MemoryStorage over the SQLite database and secure storage,
 * PoloDbContext's device rows, and the mapping of cloud user and device records into entities.
 * Each test awaits database start through Storage and uses fresh ids from NewId, so rows from
 * earlier runs do not collide. Saves that return nothing to await are polled with Until. Tests
 * that change shared rows or secure keys read the previous values first and write them back at the
 * end.
 */
using CallaRen;
using CallaRen.Data;
using CallaRen.Data.Entities;
using CallaRen.Data.Transport;
using CallaRen.Models;
using CommunityToolkit.Mvvm.Messaging;
using CountlySDK;
using Microsoft.Maui.Storage;
using SQLite;
using WCloud.Client.Door.Models;
using WCloud.Client.Models;

namespace PriraFen.Tests;

public class DataTests
{
    /// <summary>
    /// Every test constructs the class, so the host is booted before any storage call.
    /// </summary>
    public DataTests() => PlatformHost.Boot();

    static async Task<MemoryStorage> Storage()
    {
        var storage = MemoryStorage.Instance;
        // The database must be ready before the shared instance is used.
        await storage.WaitForDBInitializationAsync();
        return storage;
    }

    // Several saves are async void: wait until their result can be read.
    static async Task Until(Func<Task<bool>> done)
    {
        // Polls up to 100 times at 50 ms, about five seconds, then checks once more, so a timeout
        // fails on the condition itself.
        for (int i = 0; i < 100 && !await done(); i++) await Task.Delay(50);
        Assert.True(await done());
    }

    /// <summary>
    /// A Guid in N form is 32 hex digits without dashes, so each call gives a new id.
    /// </summary>
    static string NewId(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N");

    [Fact]
    public async Task User_saved_read_back_login_type_updated_and_avatar_cached()
    {
        var storage = await Storage();
        var before = storage.CurrentUserEntity;
        // Eight arbitrary bytes that the cached file must equal afterwards.
        var image = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4 };
        var url = PlatformHost.Files.Publish(NewId("avatar") + ".png", image);
        // The expected cache path is the URL's file name under the app's cache directory.
        var cached = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(url));
        File.WriteAllBytes(cached, new byte[64]); // an older, longer image under the same name
        // RunContinuationsAsynchronously keeps the test's continuation off the thread that sends
        // the message.
        var loaded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var recipient = new object();
        // The test waits for a GlobalMessage on the AvatarLoaded token before checking the cache;
        // the registration is removed in finally through the recipient object.
        WeakReferenceMessenger.Default.Register<object, GlobalMessage, string>(recipient, "AvatarLoaded", (r, m) => loaded.TrySetResult());
        try
        {
            var user = new UserEntity { Id = NewId("user"), Name = "Ada", Avatar = url };
            await storage.UserEntity_Update(user);
            // After the message, LocalAvatar must be the cache path and the longer stale file must
            // be replaced by exactly the published bytes.
            await loaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(cached, user.LocalAvatar);
            Assert.Equal(image, File.ReadAllBytes(cached));

            // Reading through PoloDbContext shows the save reached the database, not just the
            // entity in memory.
            Assert.Equal("Ada", (await PoloDbContext.Instance.GetUserByIdAsync(user.Id)).Name);

            // The new login type must show both in the value MemoryStorage returns and in the
            // stored user row.
            await storage.LoginType_Update("apple");
            Assert.Equal("apple", storage.LoginType_Get());
            Assert.Equal("apple", (await PoloDbContext.Instance.GetUserByIdAsync(user.Id)).LoginType);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            await storage.UserEntity_Update(before);
        }
    }

    [Fact]
    public async Task Credentials_saved_read_from_secure_storage_and_cleared()
    {
        var storage = await Storage();
        // The previous simple info and last username are kept so the end of the test can write
        // them back.
        var before = storage.UserSimpleInfo_Get();
        var lastBefore = await storage.LastLoginUsername_GetAsync();
        var user = new UserSimpleInfo { Id = NewId("cred"), Token = "tok", RefreshToken = "ref" };

        // Neither call returns a task, so the writes are awaited by polling until the id, refresh
        // token, password and last username all read back.
        storage.UserSimpleInfo_Update(user);
        storage.Password_Update("me@example.com", "secret");
        await Until(async () =>
        {
            var read = await SimpleStorage.GetUserSimpleInfoAsync();
            return read.Id == user.Id && read.RefreshToken == "ref" && read.Password == "secret"
                && await storage.LastLoginUsername_GetAsync() == "me@example.com";
        });
        var stored = await SimpleStorage.GetUserSimpleInfoAsync();
        // Account holds the name given to Password_Update, stored with the token in the same
        // record.
        Assert.Equal(("tok", "me@example.com"), (stored.Token, stored.Account));
        // Secure storage refuses a null name: caught and logged, and the last name stays.
        SimpleStorage.SetLastLoginUsernameAsync(null);
        // The logged error is found among Countly's recorded exceptions by the method name in its
        // text.
        Assert.Contains(Countly.Instance.Exceptions.ToList(), e => e.Error.Contains("SetLastLoginUsernameAsync"));
        Assert.Equal("me@example.com", await storage.LastLoginUsername_GetAsync());

        // Clearing empties every field of the simple info, but the last login name is stored apart
        // and survives.
        storage.UserSimpleInfo_Clear();
        var cleared = await SimpleStorage.GetUserSimpleInfoAsync();
        Assert.All(new[] { cleared.Id, cleared.Token, cleared.RefreshToken, cleared.Account, cleared.Password }, v => Assert.True(string.IsNullOrEmpty(v)));
        Assert.Equal("me@example.com", await storage.LastLoginUsername_GetAsync());

        storage.UserSimpleInfo_Update(before);
        SimpleStorage.SaveUserAccountAndPassword(before.Account, before.Password);
        // With no earlier name the key is removed directly, since a null name is refused, as shown
        // above.
        if (lastBefore == null) SecureStorage.Default.Remove("LastUsername");
        else SimpleStorage.SetLastLoginUsernameAsync(lastBefore);
    }

    [Fact]
    public async Task Licence_saved_twice_keeps_one_row_and_is_read()
    {
        var storage = await Storage();
        // A random id keeps this row apart from others; the second save with the same id replaces
        // the first, so the read returns the BY-SA values.
        int id = Random.Shared.Next(1_000_000, int.MaxValue);
        await storage.License_Save(new LicenseEntity { Id = id, Name = "CC BY", Url = "https://example.com/by" });
        await storage.License_Save(new LicenseEntity { Id = id, Name = "CC BY-SA", Url = "https://example.com/by-sa" });

        var licence = await storage.License_GetAsync(id);
        Assert.Equal(("CC BY-SA", "https://example.com/by-sa"), (licence.Name, licence.Url));
    }

    [Fact]
    public async Task Search_history_saved_once_listed_and_cleared()
    {
        var storage = await Storage();
        // Texts present before are kept so they can be saved again after the clear.
        var before = (await storage.SearchHistory_Get()).Select(h => h.Text).ToList();

        storage.SearchHistory_Save("benchy");
        // The repeated benchy save must not add a second entry, which Assert.Single checks below.
        storage.SearchHistory_Save("benchy");
        storage.SearchHistory_Save("cookie");
        await Until(async () => (await storage.SearchHistory_Get()).Count(h => h.Text is "benchy" or "cookie") == 2);
        Assert.Single(await storage.SearchHistory_Get(), h => h.Text == "benchy");

        storage.SearchHistory_Clear();
        // Clear removes all history, not only the two texts added here, so the count reaches zero.
        await Until(async () => (await storage.SearchHistory_Get()).Count == 0);

        // Only the count is checked after restoring.
        foreach (var text in before) storage.SearchHistory_Save(text);
        await Until(async () => (await storage.SearchHistory_Get()).Count == before.Count);
    }

    [Fact]
    public async Task Printer_data_saved_loaded_and_default_when_none()
    {
        var storage = await Storage();
        // A separate connection on the same path and flags reads and rewrites the table directly,
        // outside MemoryStorage.
        var db = new SQLiteAsyncConnection(DbSettings.DatabasePath, DbSettings.Flags, true);
        var before = await db.Table<LocalPrinterData>().ToListAsync();
        // Existing rows are kept in before and deleted so the test starts from an empty table;
        // finally restores them.
        await db.DeleteAllAsync<LocalPrinterData>();
        try
        {
            // With no row the getter gives a default object, Id 0 and a null serial, rather than
            // null.
            var none = await storage.LocalPrinter_GetAsync();
            Assert.Equal(0, none.Id);
            Assert.Null(none.WifiSerialNumber);

            var printer = new LocalPrinterData { WifiSerialNumber = "SN-1", DeviceName = "Cutter", PrintCount = 3 };
            await storage.LocalPrinter_Update(printer);
            // The same printer read anew carries no row key; its new details replace the stored ones.
            await storage.LocalPrinter_Update(new LocalPrinterData { WifiSerialNumber = "SN-1", DeviceName = "Cutter", PrintCount = 42, FirmwareVersion = "2.1" });

            var loaded = await storage.LocalPrinter_GetAsync();
            Assert.Equal(("SN-1", "Cutter", 42, "2.1"), (loaded.WifiSerialNumber, loaded.DeviceName, loaded.PrintCount, loaded.FirmwareVersion));
            // One row after two updates, the second with no key set.
            Assert.Equal(1, await db.Table<LocalPrinterData>().CountAsync());
        }
        finally
        {
            await db.DeleteAllAsync<LocalPrinterData>();
            await db.InsertAllAsync(before);
        }
    }

    [Fact]
    public async Task Shopify_customer_added_updated_read_and_token_validity()
    {
        var storage = await Storage();
        // The customer is read back by email, so a fresh address avoids rows from earlier runs.
        var email = NewId("shop") + "@example.com";
        // ExpiresAt is stored as round-trip "o" text; two days ahead makes the token valid.
        await storage.ShopifyCustomer_AddAsync(new ShopifyCustomerEntity { Email = email, AccessToken = "tok", ExpiresAt = DateTime.UtcNow.AddDays(2).ToString("o") });
        var customer = await storage.ShopifyCustomer_GetAsync(email);
        Assert.True(customer.IsTokenValid());

        customer.CartId = "cart-1";
        // Two days in the past makes the same token invalid once the update is stored and read
        // again.
        customer.ExpiresAt = DateTime.UtcNow.AddDays(-2).ToString("o");
        await storage.ShopifyCustomer_Update(customer);
        customer = await storage.ShopifyCustomer_GetAsync(email);
        Assert.Equal("cart-1", customer.CartId);
        Assert.False(customer.IsTokenValid());

        // An empty token is checked in memory, without saving.
        customer.AccessToken = "";
        Assert.False(customer.IsTokenValid());
    }

    [Fact]
    public async Task Devices_saved_added_listed_found_and_cleared()
    {
        await Storage();
        var db = PoloDbContext.Instance;
        var customer = NewId("customer");
        // Saving the same id twice replaces the row, so the name read later is renamed.
        await db.SaveDeviceAsync(new DeviceEntity { Id = customer + "-1", CustomerId = customer, Name = "one", Profile = "default" });
        await db.SaveDeviceAsync(new DeviceEntity { Id = customer + "-1", CustomerId = customer, Name = "renamed", Profile = "default" });
        // The repeated id fails alone; the others are still added.
        await db.AddDevicesAsync(new[]
        {
            new DeviceEntity { Id = customer + "-1", CustomerId = customer },
            new DeviceEntity { Id = customer + "-2", CustomerId = customer },
            new DeviceEntity { Id = customer + "-3", CustomerId = customer },
        });

        // Three devices: -1 from the saves, and -2 and -3 from the batch.
        Assert.Equal(3, (await db.GetUserDevices(customer)).Count);
        var found = await db.GetDevice(customer + "-1");
        Assert.Equal(("renamed", "default"), (found.Name, found.Profile));
        // ClearUserDevices returns the number of rows removed for that customer.
        Assert.Equal(3, await db.ClearUserDevices(customer));
        Assert.Empty(await db.GetUserDevices(customer));
    }

    /// <summary>
    /// A Door record with a Google id and a linked_email property; Tg below shares its id u1.
    /// </summary>
    static DoorUser Door() => new DoorUser
    {
        id = "u1", UserID = "ada", createdTime = "2024-05-06 07:08:09", email = "ada@example.com",
        displayName = "Ada", avatar = "https://example.com/a.png", google = "g-1",
        properties = new() { ["linked_email"] = "linked@example.com", ["theme"] = "dark" },
    };

    static TgUser Tg() => new TgUser { Id = "u1", Name = "Ada T", TotalSpace = 10, UsedSpace = 3, UploadedIds = new() { "m1", "m2" }, CollectedIds = new() { "m3" } };

    [Fact]
    public void Mapping_of_cloud_records()
    {
        // From Door alone, createdTime text parses to a DateTime, and the login type is google,
        // with Google and email bound but not Apple.
        var fromDoor = UserEntityTransport.NewUserEntity(Door(), null);
        Assert.Equal(("ada", "Ada", new DateTime(2024, 5, 6, 7, 8, 9)), (fromDoor.Account, fromDoor.Name, fromDoor.CreatedTime));
        Assert.Equal(("google", true, true, false), (fromDoor.LoginType, fromDoor.BindingGoogle, fromDoor.BindingEmail, fromDoor.BindingApple));
        Assert.True(fromDoor.TryGetProperty("theme", out var theme));
        Assert.Equal("dark", theme);
        Assert.False(fromDoor.TryGetProperty("missing", out var missing));
        // A missing property gives false and an empty string, not null.
        Assert.Equal("", missing);

        // From Tg alone, id lists join with commas, CollectedIds also fills LikedIds, and the
        // login type is email.
        var fromTg = UserEntityTransport.NewUserEntity(null, Tg());
        Assert.Equal(("u1", "m1,m2", "m3", "m3", true, "email"), (fromTg.Id, fromTg.UploadedIds, fromTg.CollectedIds, fromTg.LikedIds, fromTg.Authenticated, fromTg.LoginType));

        // With both records, Door supplies the name and login type, and Tg supplies the space
        // figures and upload list.
        var both = UserEntityTransport.NewUserEntity(Door(), Tg());
        Assert.Equal(("u1", "Ada", 10L, 3L, "m1,m2", "google"), (both.Id, both.Name, both.TotalSpace, both.UsedSpace, both.UploadedIds, both.LoginType));

        var updated = new UserEntity { Id = "u1" };
        // Update from Door copies linked_email into LinkedEmail; the later Tg update overwrites
        // the name with Tg's.
        updated.Update(Door());
        Assert.Equal(("Ada", "ada@example.com", "linked@example.com"), (updated.Name, updated.Email, updated.LinkedEmail));
        updated.Update(Tg());
        Assert.Equal(("Ada T", 10L, "m3"), (updated.Name, updated.TotalSpace, updated.LikedIds));

        // ToEntity flattens the nested id objects; Name becomes SerialNumber and Label becomes
        // CustomName.
        var device = new TbDevice
        {
            Id = new() { Id = "d1" }, CustomerId = new() { Id = "c1" }, TenantId = new() { Id = "t1" },
            CreatedTime = 1_500, Name = "SN-9", Label = "Kitchen", Type = "cutter", Profile = "default", Active = true,
        }.ToEntity();
        Assert.Equal(("d1", "c1", "t1", "SN-9", "Kitchen", "default", true), (device.Id, device.CustomerId, device.TenantId, device.SerialNumber, device.CustomName, device.Profile, device.Active));
        // CreatedTime 1500 counts milliseconds from the Unix epoch: 1 s 500 ms UTC, compared in
        // local time.
        Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc).ToLocalTime(), device.CreatedTime);
    }

    /// <summary>
    /// By row, Google wins when set, then Apple, then phone, and with none of them the type is
    /// email; email binding is false only in the phone row.
    /// </summary>
    [Theory]
    [InlineData("g", "a", "1", "google", true, true, true)]
    [InlineData(null, "a", "1", "apple", false, true, true)]
    [InlineData(null, null, "1", "phone", false, false, false)]
    [InlineData(null, null, null, "email", false, false, true)]
    public void ParseInfo_login_type_priority_and_bindings(string google, string apple, string phone, string loginType, bool bindGoogle, bool bindApple, bool bindEmail)
    {
        // Parsed once as a Google user first: the flags must not carry over.
        var user = new UserEntity { Google = "old", Apple = "old", Properties = "{\"linked_email\":\"l@example.com\"}" };
        user.ParseInfo();
        user.Google = google;
        user.Apple = apple;
        user.Phone = phone;
        user.ParseInfo();
        Assert.Equal((loginType, bindGoogle, bindApple, bindEmail), (user.LoginType, user.BindingGoogle, user.BindingApple, user.BindingEmail));
    }

    [Fact]
    public void Mapping_skips_other_ids_and_missing_records()
    {
        // With neither record there is nothing to map, so the result is null.
        Assert.Null(UserEntityTransport.NewUserEntity(null, null));
        // Update ignores records whose id, u1 here, differs from the entity's, and a null record,
        // so the name stays Kept.
        var other = new UserEntity { Id = "someone-else", Name = "Kept" };
        other.Update(Door());
        other.Update(Tg());
        other.Update((DoorUser)null);
        Assert.Equal("Kept", other.Name);
    }
}
