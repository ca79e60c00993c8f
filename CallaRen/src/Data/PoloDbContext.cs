/*
 * Manages one SQLite async connection for the app's local tables and exposes a single shared
 * instance. InitDbAsync has to succeed first, because it opens the connection and creates the
 * tables, and the other methods use dbConnection without checking IsReady. Most save methods do an
 * upsert: they query by a key, then call UpdateAsync or InsertAsync. Many catch and drop
 * exceptions, so callers see no failure, while others let exceptions reach the caller. Read
 * methods return the first match or null, apart from LoadLocalPrinterData, which falls back to a
 * new object.
 */
using CallaRen.Data.Entities;
using CallaRen.Models;
using SQLite;
using WCloud.Client.CMS.Models;
using CallaRen.Data.Transport;
using WCloud.Client.Models;

namespace CallaRen.Data
{
    public class PoloDbContext
    {
        static PoloDbContext instance;
        /// <summary>
        /// Null until InitDbAsync assigns it.
        /// </summary>
        SQLiteAsyncConnection dbConnection { get; set; }

        public static PoloDbContext Instance
        {
            get
            {
                if(instance == null)
                {
                    // The constructor stores itself into instance, so the new object does not need
                    // to be assigned here.
                    new PoloDbContext();
                }
                return instance;
            }
        }

        public bool IsReady { get; private set; }

        public PoloDbContext()
        {
            instance = this;
            IsReady = false;
        }
        public async Task InitDbAsync()
        {
            // A successful init makes later calls return at once; after a failure, the next call
            // tries again.
            if (IsReady) return;
            try
            {
                // The third argument makes sqlite-net store DateTime values as ticks.
                dbConnection = new SQLiteAsyncConnection(DbSettings.DatabasePath, DbSettings.Flags, true);

                // Create tables
                await dbConnection.CreateTablesAsync(CreateFlags.None,
                    typeof(UserEntity),
                    typeof(LicenseEntity),
                    typeof(Data.Search.HistoryEntity),
                    typeof(ChatLocalMessage),
                    typeof(ChatContactEntity),
                    typeof(ChatConversationEntity),
                    typeof(CMSNewsEntity),
                    typeof(Models.LocalPrinterData),
                    typeof(ShopifyCustomerEntity),
                    typeof(DeviceEntity));

                IsReady = true;
            }
            catch (Exception)
            {
                // The exception does not reach the caller; IsReady is the only sign that init
                // failed.
                IsReady = false;
            }
        }

        /// <summary>
        /// The returned void cannot be awaited, so the caller cannot tell when saving ends.
        /// Licenses are saved one after another, and a null list or null entries are skipped.
        /// </summary>
        public async void SaveAllLicenses(List<LicenseEntity> entities)
        {
            if(entities != null)
            {
                foreach(var license in entities)
                {
                    if(license != null) await SaveLicense(license);
                }
            }
        }

        public async Task SaveLicense(LicenseEntity license)
        {
            try
            {
                // Upsert keyed by Id; UpdateAsync writes to the row whose primary key matches
                // license. Any error is discarded.
                var entity = await dbConnection.Table<LicenseEntity>().Where(s => s.Id == license.Id).FirstOrDefaultAsync();
                if (entity != null)
                {
                    await dbConnection.UpdateAsync(license);
                }
                else
                {
                    await dbConnection.InsertAsync(license);
                }
            }
            catch (Exception exp)
            {

            }
        }

        public async Task<LicenseEntity> GetLicenseAsync(int id)
        {
            return await dbConnection.Table<LicenseEntity>().Where(s => s.Id == id).FirstOrDefaultAsync();
        }

        public async Task SaveUserAsync(UserEntity user)
        {
            try
            {
                // Same upsert pattern as SaveLicense, keyed by user Id; errors are discarded.
                var entity = await dbConnection.Table<UserEntity>().Where(s => s.Id == user.Id).FirstOrDefaultAsync();
                if (entity != null)
                {
                    await dbConnection.UpdateAsync(user);
                }
                else
                {
                    await dbConnection.InsertAsync(user);
                }
            }
            catch (Exception exp)
            {

            }
        }

        public async Task<UserEntity> GetUserByIdAsync(string id)
        {
            // Returns null when no user has that id.
            return await dbConnection.Table<UserEntity>().FirstOrDefaultAsync(s => s.Id == id);
        }

        /// <summary>
        /// Search
        /// </summary>

        public async void SaveSearchHistory(string text)
        {
            // Inserts a text only if it is not already stored, so repeated searches leave one row.
            // Runs as async void, so callers continue before it finishes.
            try
            {
                var entity = await dbConnection.Table<Data.Search.HistoryEntity>().Where(s => s.Text == text).FirstOrDefaultAsync();
                if (entity == null)
                {
                    await dbConnection.InsertAsync(new Data.Search.HistoryEntity(text));
                }
            }
            catch (Exception exp)
            {

            }
        }

        public async void ClearSearchHistory()
        {
            // Removes every history row.
            await dbConnection.DeleteAllAsync<Data.Search.HistoryEntity>();
        }

        public async Task<List<Data.Search.HistoryEntity>> GetSearchHistory()
        {
            // No ORDER BY is given, so SQLite does not guarantee the order of the rows.
            return await dbConnection.Table<Data.Search.HistoryEntity>().ToListAsync();
            
        }

        /// <summary>
        /// Chat
        /// </summary>

        public async Task SaveChatContactAsync(ChatContactEntity contact)
        {
            // Existence is checked by Email, while UpdateAsync writes to the row whose primary key
            // matches contact. Exceptions here reach the caller.
            var entity = await dbConnection.Table<ChatContactEntity>().Where(s => s.Email == contact.Email).FirstOrDefaultAsync();
            if (entity != null)
            {
                await dbConnection.UpdateAsync(contact);
            }
            else
            {
                await dbConnection.InsertAsync(contact);
            }
        }

        public async Task<ChatContactEntity> GetChatInboxContactAsync(string doorIdOrEmail, string inboxIdentifier)
        {
            // Matches either DoorUserId or Email, limited to one inbox, and returns the first hit
            // or null.
            return await dbConnection.Table<ChatContactEntity>().Where(s => (s.DoorUserId == doorIdOrEmail || s.Email == doorIdOrEmail) && s.InboxIdentifier == inboxIdentifier).FirstOrDefaultAsync();
        }

        public async Task<ChatContactEntity> GetChatInboxContactAsync(string doorIdOrEmail)
        {
            // Same match as the overload above, across every inbox.
            return await dbConnection.Table<ChatContactEntity>().Where(s => s.DoorUserId == doorIdOrEmail || s.Email == doorIdOrEmail).FirstOrDefaultAsync();
        }

        public async Task SaveChatConversationAsync(ChatConversationEntity conversation)
        {
            var entity = await dbConnection.Table<ChatConversationEntity>().Where(s => s.Id == conversation.Id).FirstOrDefaultAsync();
            // Exceptions here reach the caller.
            if (entity != null) await dbConnection.UpdateAsync(conversation);
            else await dbConnection.InsertAsync(conversation);
        }

        public async Task<List<ChatConversationEntity>> GetChatConversationsAsync(string chatApiInboxIdentifier)
        {
            return await dbConnection.Table<ChatConversationEntity>().Where(v => v.InboxIdentifier == chatApiInboxIdentifier).ToListAsync();
        }

        public async Task<bool> InsertMsgIfNotExists(ChatLocalMessage msg)
        {
            try
            {
                // Returns true only when the message was inserted. It returns false when a row
                // with that Id already exists or when any error occurs.
                var count = await dbConnection.Table<ChatLocalMessage>().Where(s => s.Id == msg.Id).CountAsync();
                if (count == 0)
                {
                    await dbConnection.InsertAsync(msg);
                    return true;
                }
            }
            catch (Exception exp)
            {

            }
            return false;
        }

        public async Task SetMsgRead(int id)
        {
            try
            {
                var Msg = await dbConnection.Table<ChatLocalMessage>().FirstOrDefaultAsync(s => s.Id == id);
                if (Msg != null)
                {
                    // Writes only when the flag actually changes, so repeated calls for a read
                    // message cost just the lookup.
                    if (Msg.isNew)
                    {
                        Msg.isNew = false;
                        await dbConnection.UpdateAsync(Msg);
                    }
                }
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// True means a new row was inserted. An existing row is overwritten when update is true
        /// but still reports false, is left as it is when update is false, and any error also gives
        /// false.
        /// </summary>
        public async Task<bool> SaveChatMsgAsync(ChatLocalMessage msg, bool update)
        {
            try
            {
                var entity = await dbConnection.Table<ChatLocalMessage>().Where(s => s.Id == msg.Id).FirstOrDefaultAsync();
                if (entity == null)
                {
                    await dbConnection.InsertAsync(msg);
                    return true;
                }
                else
                {
                    if (update)
                    {
                        await dbConnection.UpdateAsync(msg);
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {

            }
            return false;
        }
        public async Task<ChatLocalMessage> GetChatMsgByIdAsync(int id)
        {
            // Returns null when no message has that id.
            return await dbConnection.Table<ChatLocalMessage>().FirstOrDefaultAsync(s => s.Id == id);
        }

        public async Task<List<ChatLocalMessage>> GetChatInboxMsgsAsync(string inboxIdentifier, int conversationId)
        {
            // Messages of that conversation, oldest first; a conversationId of 0 returns every
            // conversation in the inbox.
            return await dbConnection.Table<ChatLocalMessage>().OrderBy(v => v.CreatedAt).Where(v => v.InboxIdentifier == inboxIdentifier && (conversationId == 0 || v.ConversationId == conversationId)).ToListAsync();
        }

        public async Task<int> ClearChatMsgsAsync()
        {
            // Returns the number of rows deleted.
            return await dbConnection.DeleteAllAsync<ChatLocalMessage>();
        }

        public async Task UpdateLocalPath(int id, string localPath)
        {
            try
            {
                var Msg = await dbConnection.Table<ChatLocalMessage>().FirstOrDefaultAsync(s => s.Id == id);
                // An unknown id is ignored.
                if (Msg != null)
                {
                    Msg.LocalPath = localPath;
                    await dbConnection.UpdateAsync(Msg);
                }
            }
            catch (Exception exp)
            {

            }
        }


        /// <summary>
        /// CMS News
        /// </summary>

        public async Task<bool> SaveNews(CMSNewV2 news)
        {
            try
            {
                var count = await dbConnection.Table<CMSNewsEntity>().Where(s => s.NewsID == news.NewsID).CountAsync();
                if (count == 0)
                {
                    var entity = new CMSNewsEntity();
                    entity.NewsID = news.NewsID;
                    entity.isNew = true;
                    await dbConnection.InsertAsync(entity);
                    return true;
                }
                else
                {
                    var entity = await dbConnection.Table<CMSNewsEntity>().FirstOrDefaultAsync(s => s.NewsID == news.NewsID);
                    // If the row is not found on this second read, the item is treated as unread.
                    if(entity == null)
                        return true;
                    return entity.isNew;
                }
            }
            catch (Exception exp)
            {
                return false;
            }
        }

        public async Task SetNewsRead(int id)
        {
            try
            {
                // Matches on NewsID, the same key SaveNews uses, not on the table's own row key.
                var news = await dbConnection.Table<CMSNewsEntity>().FirstOrDefaultAsync(s => s.NewsID == id);
                if (news != null)
                {
                    if (news.isNew)
                    {
                        news.isNew = false;
                        await dbConnection.UpdateAsync(news);
                    }
                }
            }
            catch (Exception exp)
            {

            }
        }



        //Printer

        public async Task SaveLocalPrinterData(LocalPrinterData data)
        {
            // Upsert keyed by WifiSerialNumber; the found row's key is carried onto data, so the
            // update writes that row.
            var entity = await dbConnection.Table<LocalPrinterData>().Where(s => s.WifiSerialNumber == data.WifiSerialNumber).FirstOrDefaultAsync();
            // Exceptions here reach the caller.
            if (entity != null)
            {
                data.Id = entity.Id;
                await dbConnection.UpdateAsync(data);
            }
            else
            {
                await dbConnection.InsertAsync(data);
            }
        }

        public async Task<LocalPrinterData> LoadLocalPrinterData()
        {
            // Only the first row is read. An empty table yields a new default object that is not
            // saved, so callers never get null.
            var entity = await dbConnection.Table<LocalPrinterData>().FirstOrDefaultAsync();
            if (entity == null)
                entity = new LocalPrinterData();

            return entity;
        }


        //Shopify Customer

        public async Task AddShopifyCustomerAsync(ShopifyCustomerEntity customer)
        {
            try
            {
                // A plain insert; any failure, such as a duplicate key, is discarded.
                await dbConnection.InsertAsync(customer);
            }
            catch (Exception exp)
            {
            }
        }

        public async Task UpdateShopifyCustomerAsync(ShopifyCustomerEntity customer)
        {
            try
            {
                // Writes by the entity's primary key; an error, or a row that is not there, is not
                // reported.
                await dbConnection.UpdateAsync(customer);
            }
            catch (Exception exp)
            {
            }
        }

        public async Task<ShopifyCustomerEntity> GetShopifyCustomerAsync(string email)
        {
            // Returns null when no customer has that email.
            return await dbConnection.Table<ShopifyCustomerEntity>().FirstOrDefaultAsync(s => s.Email == email);
        }

        //Devices

        public async Task SaveDeviceAsync(DeviceEntity device)
        {
            try
            {
                // Upsert keyed by Id; errors are discarded.
                var entity = await dbConnection.Table<DeviceEntity>().Where(v => v.Id == device.Id).FirstOrDefaultAsync();
                if (entity != null)
                {
                    await dbConnection.UpdateAsync(device);
                }
                else
                {
                    await dbConnection.InsertAsync(device);
                }
            }
            catch (Exception exp)
            {
            }
        }

        public async Task AddDevicesAsync(IEnumerable<DeviceEntity> devices)
        {
            // Each device is inserted separately, so one failing insert, such as a duplicate, is
            // skipped while the rest go on.
            foreach (var device in devices)
            {
                try
                {
                    await dbConnection.InsertAsync(device);
                }
                catch (Exception exp)
                {
                }
            }
        }

        public async Task<List<DeviceEntity>> GetUserDevices(string customerId)
        {
            return await dbConnection.Table<DeviceEntity>().Where(v => v.CustomerId == customerId).ToListAsync();
        }

        public async Task<int> ClearUserDevices(string customerId)
        {
            // Returns how many rows were deleted for that customer.
            return await dbConnection.Table<DeviceEntity>().DeleteAsync(v => v.CustomerId == customerId);
        }

        public async Task<DeviceEntity?> GetDevice(string id)
        {
            // Looks up by primary key and returns null when there is no such row.
            return await dbConnection.FindAsync<DeviceEntity>(id);
        }

    }
}
