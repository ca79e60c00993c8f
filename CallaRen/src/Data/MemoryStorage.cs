/*
 * Keeps the signed-in user's details in memory and passes most other storage requests to the
 * shared PoloDbContext. Creating the object starts a background task that opens the database,
 * loads the simple user info from SimpleStorage, then loads the matching UserEntity and starts the
 * avatar download. Callers await WaitForDBInitializationAsync before relying on the database or on
 * userinfo. The simpleuser and userinfo fields act as caches: getters return them as they are, and
 * update methods replace them before persisting. The avatar download saves the image to the cache
 * directory and announces it through the default WeakReferenceMessenger.
 */
using CallaRen.Data.Entities;
using CallaRen.Models;
using CallaRen.Services;
using WCloud.Client.Models;

namespace CallaRen.Data
{
    public class MemoryStorage
    {
        /// <summary>
        /// Single shared instance, read and created through Instance under storageLock.
        /// </summary>
        static MemoryStorage storage;
        static readonly object storageLock = new object();
        private readonly Task _initializationTask;

        /// <summary>
        /// Cached copy of the SimpleStorage user record; null until CheckIfUserSetAsync finds one.
        /// </summary>
        UserSimpleInfo simpleuser;
        /// <summary>
        /// Cached database user; set by initialization, UserEntity_Update or
        /// UserEntity_GetByIdAsync, and may be null.
        /// </summary>
        UserEntity userinfo;

        /// <summary>
        /// Lazy creation under a lock, so two threads that both ask first share one instance and one
        /// initialization task.
        /// </summary>
        public static MemoryStorage Instance
        {
            get
            {
                lock (storageLock)
                {
                    if (storage == null)
                    {
                        storage = new MemoryStorage();
                    }
                    return storage;
                }
            }
        }

        PoloDbContext dbContext;
        public MemoryStorage()
        {
            // Any direct construction replaces the instance that Instance hands out, along with
            // its initialization task.
            storage = this;
            dbContext = PoloDbContext.Instance;

            // The steps run in order because each one needs the one before it: tables must exist
            // before the user lookup, and simpleuser.Id is needed for that lookup.
            _initializationTask = Task.Run(async () =>
            {
                await dbContext.InitDbAsync();
                await CheckIfUserSetAsync();
                // If SimpleStorage has no user, simpleuser stays null here and the task faults;
                // WaitForDBInitializationAsync rethrows that exception.
                userinfo = await dbContext.GetUserByIdAsync(simpleuser.Id);

                // The returned task is not awaited, so initialization can complete before the
                // avatar file is written.
                UpdateUserAvatarImage();
            });
        }

        public async Task WaitForDBInitializationAsync()
        {
            // Awaiting the task again after it completes returns at once, or rethrows the same
            // exception.
            await _initializationTask;
        }

        /// <summary>
        /// Returns the cache without loading it, so this is null before initialization has read
        /// SimpleStorage.
        /// </summary>
        public UserSimpleInfo UserSimpleInfo_Get()
        {
            return simpleuser;
        }

        /// <summary>
        /// Loads from SimpleStorage if needed and never returns null. The empty fallback object is
        /// not cached, so a later call tries the load again.
        /// </summary>
        public async Task<UserSimpleInfo> UserSimpleInfo_GetSafetyAsync()
        {
            await CheckIfUserSetAsync();
            if (simpleuser != null) return simpleuser;
            return new UserSimpleInfo();
        }

        private async Task CheckIfUserSetAsync()
        {
            // A null result leaves the field null, so the next caller retries the read.
            if(simpleuser == null)
            {
                simpleuser = await SimpleStorage.GetUserSimpleInfoAsync();
            }
        }

        public void UserSimpleInfo_Update(UserSimpleInfo user)
        {
            // The cache is replaced before saving, so later getters see the new user even if
            // persisting is still in progress.
            simpleuser = user;
            SimpleStorage.SaveUserSimpleInfo(user);
        }

        public void Password_Update(string account, string password)
        {
            // Does nothing when no user is cached, so the account is not saved either.
            if (simpleuser == null) return;
            simpleuser.Account = account;
            simpleuser.Password = password;
            SimpleStorage.SaveUserAccountAndPassword(account, password);
            SimpleStorage.SetLastLoginUsernameAsync(account);
        }

        public async Task LoginType_Update(string loginType)
        {
            // Does nothing until a UserEntity is loaded.
            if (userinfo != null)
            {
                userinfo.LoginType = loginType;
                await dbContext.SaveUserAsync(userinfo);
            }
        }

        public string LoginType_Get()
        {
            // Reads userinfo directly, so it depends on initialization or a user load having set
            // it.
            return userinfo.LoginType;
        }

        public void UserSimpleInfo_Clear()
        {
            // Only the stored copy is cleared; simpleuser keeps its value, so UserSimpleInfo_Get
            // still returns it until it is replaced.
            SimpleStorage.ClearUserSimpleInfo();
        }

        public async Task<string> LastLoginUsername_GetAsync()
        {
            return await SimpleStorage.GetLastLoginUsernameAsync();
        }

        public async Task ShopifyCustomer_AddAsync(ShopifyCustomerEntity customer)
        {
            await dbContext.AddShopifyCustomerAsync(customer);
        }

        public async Task ShopifyCustomer_Update(ShopifyCustomerEntity customer)
        {
            await dbContext.UpdateShopifyCustomerAsync(customer);
        }

        public async Task<ShopifyCustomerEntity> ShopifyCustomer_GetAsync(string email)
        {
            return await dbContext.GetShopifyCustomerAsync(email);
        }

        public UserEntity CurrentUserEntity
        {
            get
            {
                return userinfo;
            }
        }

        public async Task UserEntity_Update(UserEntity user)
        {
            // The cache and the avatar download are updated before the save, and the download is
            // not awaited.
            userinfo = user;
            UpdateUserAvatarImage();
            await dbContext.SaveUserAsync(user);
        }

        public async Task<UserEntity> UserEntity_GetByIdAsync(string id)
        {
            // A cache hit needs the same Id. Any other id replaces the cached user with the
            // result, which may be null, so looking up another user changes CurrentUserEntity.
            if (userinfo != null && userinfo.Id == id)
            {
                return userinfo;
            }
            userinfo = await dbContext.GetUserByIdAsync(id);

            UpdateUserAvatarImage();
            return userinfo;
        }

        //Idea-Printer-Chat
        public async Task LocalPrinter_Update(LocalPrinterData data)
        {
            await dbContext.SaveLocalPrinterData(data);
        }
        public async Task<LocalPrinterData> LocalPrinter_GetAsync()
        {
            return await dbContext.LoadLocalPrinterData();
        }

        public async Task License_Save(LicenseEntity license)
        {
            await dbContext.SaveLicense(license);
        }

        public async Task<LicenseEntity> License_GetAsync(int id)
        {
            return await dbContext.GetLicenseAsync(id);
        }

        public async Task<List<ChatLocalMessage>> Chat_Msg_GetAsync(string inboxIdentifier, int conversationId)
        {
            return await dbContext.GetChatInboxMsgsAsync(inboxIdentifier, conversationId);
        }
        public async Task<List<ChatConversationEntity>> Chat_Conversation_GetAsync(string chatApiInboxIdentifier)
        {
            return await dbContext.GetChatConversationsAsync(chatApiInboxIdentifier);
        }

        public async Task<bool> Chat_Msg_SaveAsync(ChatLocalMessage msg, bool update)
        {
            return await dbContext.SaveChatMsgAsync(msg, update);
        }

        public async Task<bool> Chat_Msg_InsertNotExistsAsync(ChatLocalMessage msg)
        {
            return await dbContext.InsertMsgIfNotExists(msg);
        }

        public async Task Chat_Msg_SetReadAsync(int id)
        {
            await dbContext.SetMsgRead(id);
        }

        public async Task<int> Chat_Msg_ClearAsync()
        {
            return await dbContext.ClearChatMsgsAsync();
        }

        public async Task<ChatContactEntity> Chat_Contact_GetAsync(string doorIdOrEmail, string inboxIdentifier)
        {
            return await dbContext.GetChatInboxContactAsync(doorIdOrEmail, inboxIdentifier);
        }
        public async Task<ChatContactEntity> Chat_Contact_GetAsync(string doorIdOrEmail)
        {
            return await dbContext.GetChatInboxContactAsync(doorIdOrEmail);
        }
        public async Task Chat_Contact_SaveAsync(ChatContactEntity contact)
        {
            await dbContext.SaveChatContactAsync(contact);
        }

        public async Task Chat_Conversation_SaveAsync(ChatConversationEntity conversation)
        {
            await dbContext.SaveChatConversationAsync(conversation);
        }

        public async Task LocalPath_UpdateAsync(int id, string localPath)
        {
            await dbContext.UpdateLocalPath(id, localPath);
        }

        //CMS News
        public async Task News_SetReadAsync(int id)
        {
            await dbContext.SetNewsRead(id);
        }
        public async Task<bool> News_SaveAsync(WCloud.Client.CMS.Models.CMSNewV2 news)
        {
            return await dbContext.SaveNews(news);
        }


        //SearchHistory
        public void SearchHistory_Save(string text)
        {
            dbContext.SaveSearchHistory(text);
        }

        public async Task<List<Data.Search.HistoryEntity>> SearchHistory_Get()
        {
            return await dbContext.GetSearchHistory();
        }
        public void SearchHistory_Clear()
        {
            dbContext.ClearSearchHistory();
        }


        //images
        public async Task UpdateUserAvatarImage()
        {
            try
            {
                if (userinfo != null && !string.IsNullOrEmpty(userinfo.Avatar))
                {
                    // Image URL of the image you want to download and cache
                    string imageUrl = userinfo.Avatar;
                    string filename = Path.GetFileName(imageUrl);
                    // A new HttpClient is created and disposed on each call.
                    using var httpClient = new HttpClient();
                    using var response = await httpClient.GetAsync(imageUrl);

                    // On a non-success status nothing is written and LocalAvatar keeps its earlier
                    // value.
                    if (response.IsSuccessStatusCode)
                    {
                        string localFilePath = Path.Combine(FileSystem.CacheDirectory, filename);

                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // Create truncates an existing file, so nothing of a previous,
                            // longer image is left behind.
                            using (var localFileStream = File.Create(localFilePath))
                            {
                                await stream.CopyToAsync(localFileStream);
                            }
                        }
                        // The path is set on the current userinfo object only; it is not saved to
                        // the database here.
                        userinfo.LocalAvatar = localFilePath;

                        // Reaches recipients registered for GlobalMessage with the "AvatarLoaded"
                        // token.
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send<GlobalMessage, string>(new GlobalMessage("Changed", "", 0, 0f), "AvatarLoaded");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the download or the file write is logged, and the local avatar
                // path is reset to empty.
                LogService.Instance.SendExceptionLog(ex.ToString());
                userinfo.LocalAvatar = "";
            }
        }
    }
}
