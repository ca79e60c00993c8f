/*
 * Keeps one chat session with a cloud chat inbox for the signed-in user. It registers the user as
 * a contact or reuses the stored one, picks or later creates a conversation, and opens the chat
 * socket. Messages from local storage, server fetches and socket pushes are merged into one
 * in-memory list ordered by ascending Id. The constructor sets the static Instance and starts a
 * background history load; EnsureInitializedAsync then runs ConnectChatServer, ConnectChatService
 * and OpenConversationAsync in that order. State, received messages and unread news go out through
 * WeakReferenceMessenger on three named channels.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using CallaRen.CloudConnection;
using CallaRen.Data;
using CallaRen.Data.Entities;
using CallaRen.Data.Transport;
using CallaRen.Helper;
using CallaRen.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WCloud.Client;
using WCloud.Client.Chat.Models;
using WCloud.Client.Models;

namespace CallaRen.Services
{
    /// <summary>
    /// Each construction overwrites the static Instance, and RefreshMsgsAsync reaches
    /// GetLastNewMsgsAsync through Instance rather than this, so the most recently constructed
    /// object serves that call.
    /// </summary>
    public class ChatMessageService
    {
        /// <summary>
        /// Inbox key passed to nearly every cloud and storage call, so stored contacts,
        /// conversations and messages are all filed under it.
        /// </summary>
        private const string ChatInboxIdentifier = "YOUR_CHAT_INBOX_IDENTIFIER";
        private readonly CloudConnectionService cloudConnectionService;
        private readonly MemoryStorage mStorage;
        private readonly WCloudClient cloudClient;
        /// <summary>
        /// Set only by EnsureInitializedAsync; ConnectChatService looks up the stored contact by
        /// this value to get the socket's pubsub token.
        /// </summary>
        private string UserMail;
        /// <summary>
        /// Kept in ascending Id order by InsertMessage; GetMessages hands out this same list
        /// object, so later inserts and clears are visible to callers.
        /// </summary>
        private readonly List<ChatLocalMessage> messages;
        /// <summary>
        /// Background history load started by the constructor; CheckHistoryMsgsAsync catches its
        /// own exceptions, so awaiting this task does not throw.
        /// </summary>
        private readonly Task _initializationTask;
        public string ContactIdentifier { get; private set; }
        public string ConversationId { get; private set; }
        public ChatLocalMessage CurrentMessage { get; set; }
        /// <summary>
        /// Moves Disconnected, Connecting, Connected inside ConnectChatServer; every send method
        /// returns null unless it is Connected.
        /// </summary>
        public ChatServerState ConnectState;
        /// <summary>
        /// Set when a message not sent by the customer is newly stored or added to the list; only
        /// SetAllMessageRead clears it.
        /// </summary>
        public bool HasNews { get; set; }
        /// <summary>
        /// True when stored messages were found at startup; while true, ConnectChatServer keeps the
        /// list instead of clearing it, and server messages merge into it.
        /// </summary>
        public bool HasHistoryMessages { get; private set; }
        public bool ShouldAutoInitialize { get; private set; }
        public enum InitializationState { None, Loading, Completed, Failed }
        public InitializationState InitState { get; private set; } = InitializationState.None;
        /// <summary>
        /// Re-read from MemoryStorage on every access, so it reflects whichever user is current at
        /// the time of the call.
        /// </summary>
        static UserSimpleInfo simpleUser => CallaRen.Data.MemoryStorage.Instance.UserSimpleInfo_Get();
        /// <summary>
        /// Set by OpenConversationAsync; EnsureConversationAsync and SendUserInfo read its
        /// SourceId, Email and Name.
        /// </summary>
        private ChatContactEntity currentContact =null;
        public static ChatMessageService Instance { get; set; }
        /// <summary>
        /// Loaded lazily by GetTimezoneOffset on first need and stays null if loading fails, so the
        /// next call retries.
        /// </summary>
        private TimezoneData timezoneList;
        public ChatMessageService()
        {
            Instance = this;
            CurrentMessage = null;
            ConnectState = ChatServerState.Disconnected;
            HasNews = false;
            HasHistoryMessages = false;
            ShouldAutoInitialize = false;
            cloudConnectionService = CloudConnectionService.Instance;
            mStorage = MemoryStorage.Instance;
            cloudClient = cloudConnectionService.cloudClient;
            messages = new List<ChatLocalMessage>();
            // Runs the history load off the calling thread so the constructor returns at once;
            // callers that need the result await WaitForHistoryCheckAsync.
            _initializationTask = Task.Run(async () =>
            {
                await CheckHistoryMsgsAsync();
            });
        }
  
        private async Task CheckHistoryMsgsAsync()
        {
            try
            {
                // Storage is queried only after its database has finished opening, so a service
                // built early at startup does not read a database that is not ready.
                await mStorage.WaitForDBInitializationAsync();
                var msgs = await mStorage.Chat_Msg_GetAsync(ChatInboxIdentifier, 0);
                HasHistoryMessages = msgs != null && msgs.Any();

                if (HasHistoryMessages)
                {
                    foreach (var msg in msgs)
                    {
                        // Added straight to the list, bypassing InsertMessage, so the list order
                        // here is the order storage returns.
                        messages.Add(msg);
                    }
                    ShouldAutoInitialize = true;
                }
            }
            catch (Exception e)
            {
             
            }
        }
        public async Task WaitForHistoryCheckAsync()
        {
            if (_initializationTask != null)
            {
                await _initializationTask;
            }
        }

        /// <summary>
        /// Returns true only when both the init state is Completed and the socket state is
        /// Connected. A Completed instance that was later disconnected falls through and connects
        /// again. A caller arriving while another call is Loading polls every 100 ms and then
        /// reports that call's outcome instead of starting a second connect.
        /// </summary>
        public async Task<bool> EnsureInitializedAsync(string userMail)
        {
            if (InitState == InitializationState.Completed &&
                ConnectState == ChatServerState.Connected)
            {
                return true;
            }

            if (InitState == InitializationState.Loading)
            {
                while (InitState == InitializationState.Loading)
                {
                    await Task.Delay(100);
                }
                return InitState == InitializationState.Completed &&
                       ConnectState == ChatServerState.Connected;
            }

            InitState = InitializationState.Loading;
            // Subscribers on ChatMessage_State see Initializing before ConnectChatServer sends its
            // own Connecting state.
            WeakReferenceMessenger.Default.Send(new GlobalMessage("Initializing"), "ChatMessage_State");

            try
            {
                UserMail = userMail;
                // Most failures come back as false, with ConnectChatServer having already sent its
                // disconnected state; only an exception reaching the catch below sends
                // InitializationFailed.
                bool success = await ConnectChatServer();

                if (success)
                {
                    InitState = InitializationState.Completed;
                    return true;
                }
                else
                {
                    InitState = InitializationState.Failed;
                    return false;
                }
            }
            catch (Exception ex)
            {
                InitState = InitializationState.Failed;
                WeakReferenceMessenger.Default.Send(new GlobalMessage("InitializationFailed"), "ChatMessage_State");
                return false;
            }
        }
        public async Task GetSystemMessage()
        {
            try
            {
                var result = await cloudClient.Chat.GetAllChatCampaignsAsync();
                if (result != null)
                {
                    var campaigns = result.SerialObj;
                    foreach (var item in campaigns)
                    {
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns the live list rather than a copy.
        /// </summary>
        public List<ChatLocalMessage> GetMessages()
        {
            return messages;
        }

        /// <summary>
        /// Same as EnsureInitializedAsync with the success flag dropped.
        /// </summary>
        public async Task Init(string userMail)
        {
            await EnsureInitializedAsync(userMail);
        }


        /// <summary>
        /// Returns early when already Connected, which also keeps the socket handler from being
        /// added twice. Otherwise it opens contact, conversation and socket, merges the current
        /// conversation's stored and fetched messages, and only then sets Connected and subscribes
        /// to socket pushes. Any failure before that point resets to Disconnected and returns
        /// false.
        /// </summary>
        public async Task<bool> ConnectChatServer()
        {
            if (ConnectState == ChatServerState.Connected)
                return true;
            ConnectState = ChatServerState.Connecting;
            WeakReferenceMessenger.Default.Send(new GlobalMessage("Connecting"), "ChatMessage_State");
            var connectresult = await ConnectChatService();
            if (!connectresult)
            {
                ConnectState = ChatServerState.Disconnected;
                WeakReferenceMessenger.Default.Send(new GlobalMessage("Disonnected"), "ChatMessage_State");
                return false;
            }
            try
            {
                // Without startup history the list is rebuilt from the conversation's messages;
                // with history, existing entries stay and duplicates are skipped by Id.
                if (!HasHistoryMessages)
                {
                    this.messages.Clear();
                }

                // Returns every stored message of the current conversation, not only new ones, and
                // may set HasNews while storing fresh server messages.
                var res = await GetLastNewMsgsAsync();
                if (res != null)
                {
                    foreach (var item in res)
                    {
                        InsertMessage(item);
                    }
                }

                if (HasNews)
                    SetNotificationChanged();
            }
            catch (Exception ex)
            {
                ConnectState = ChatServerState.Disconnected;
                WeakReferenceMessenger.Default.Send(new GlobalMessage("Disonnected"), "ChatMessage_State");
                return false;
            }

            // Connected is set before the handler is attached, so a push arriving right after is
            // handled with the send methods already enabled.
            ConnectState = ChatServerState.Connected;
            WeakReferenceMessenger.Default.Send(new GlobalMessage("Connected"), "ChatMessage_State");
            cloudClient.ChatSocket.MessagesReceived += OnChatMsgReceived;

            await InBusinessHours();
            // Async void, so contact details are updated in the background without delaying the
            // return; its errors are caught inside it.
            SendUserInfo();

            return true;
        }
        
        /// <summary>
        /// State and the disconnected message go out first, then the socket handler is removed and
        /// the socket closed; any exception is ignored, so the state stays Disconnected either way.
        /// </summary>
        public async Task DisconnectChatServer()
        {
            try
            {
                ConnectState = ChatServerState.Disconnected;
                WeakReferenceMessenger.Default.Send(new GlobalMessage("Disonnected"), "ChatMessage_State");
                cloudClient.ChatSocket.MessagesReceived -= OnChatMsgReceived;
                await cloudClient.ChatSocket.Disconnect();
            }
            catch (Exception ex)
            {

            }
        }
  
        /// <summary>
        /// Finds the stored contact for this user and inbox, or creates one on the server, saves it
        /// and opens the socket with its pubsub token. It then takes the server's last conversation
        /// for that contact and reuses the stored entity when the last stored one has the same Id,
        /// otherwise saves a new one. With no conversation on the server, ConversationId becomes
        /// empty and the first send creates one.
        /// </summary>
        private async Task<bool> OpenConversationAsync()
        {
            try
            {
                var doorUser = await CallaRen.Data.MemoryStorage.Instance.UserEntity_GetByIdAsync(simpleUser.Id);
                var contactEntity = await mStorage.Chat_Contact_GetAsync(doorUser.Id, ChatInboxIdentifier);
                if (contactEntity == null)
                {
                    string phoneNumber = null;
                    if (!string.IsNullOrEmpty(doorUser.Phone))
                        phoneNumber = doorUser.Phone.StartsWith("+") ? doorUser.Phone : "+86" + doorUser.Phone;

                    var reqContact = new ChatReqContact
                    {
                        Identifier = doorUser.Id,
                        Email = doorUser.Email,
                        Name = doorUser.Name,
                        PhoneNumber = phoneNumber,
                        AvatarUrl = doorUser.Avatar,
                        CustomAttributes = GetUserCustomAttribute()
                    };
                    var res = await cloudClient.Chat.CreateContactAsync(ChatInboxIdentifier, reqContact);
                    // On failure nothing is stored and the caller reports a failed connect.
                    if (!res.IsSuccess)
                    {
                        return false;
                    }
                    contactEntity = new ChatContactEntity
                    {
                        DoorUserId = doorUser.Id,
                        Id = res.SerialObj.Id,
                        Name = res.SerialObj.Name,
                        SourceId = res.SerialObj.SourceId,
                        PubsubToken = res.SerialObj.PubsubToken,
                        Email = res.SerialObj.Email,
                        PhoneNumber = res.SerialObj.PhoneNumber,
                        InboxIdentifier = ChatInboxIdentifier,
                    };
                    await mStorage.Chat_Contact_SaveAsync(contactEntity);
                    // For a newly created contact the socket opens here, and ConnectChatService
                    // opens it again with the token of the contact it finds by mail.
                    await cloudClient.ChatSocket.ConnectAsync(contactEntity.PubsubToken, "", "");
                }

                currentContact = contactEntity;
                // The contact's SourceId, not its Id, is the identifier used in the later
                // conversation and message calls.
                ContactIdentifier = contactEntity.SourceId;

                Conversation lastConv = null;
                var conversations = await cloudClient.Chat.GetAllConversationsAsync(ChatInboxIdentifier, ContactIdentifier);
                if (conversations != null && conversations.SerialObj != null && conversations.SerialObj.Length > 0)
                {
                    // The last array element is taken as the current conversation, so this depends
                    // on the order the server returns.
                    lastConv = conversations.SerialObj.Last();
                }

                if (lastConv != null)
                {
                    var conversationEntities = await mStorage.Chat_Conversation_GetAsync(ChatInboxIdentifier);
                    ChatConversationEntity conversationEntity;

                    // Only the last stored conversation is compared; a different server Id leads
                    // to a new saved entity, and the stored one is reused only on a match.
                    if (!conversationEntities.Any() || conversationEntities.Last().Id != lastConv.Id)
                    {
                        conversationEntity = new ChatConversationEntity
                        {
                            Id = lastConv.Id,
                            InboxId = lastConv.InboxId,
                            ContackIdentifier = lastConv.Contact.Identifier,
                            Status = lastConv.Status,
                            InboxIdentifier = ChatInboxIdentifier,
                        };
                        await mStorage.Chat_Conversation_SaveAsync(conversationEntity);
                    }
                    else
                    {
                        conversationEntity = conversationEntities.Last();
                    }
                    ConversationId = conversationEntity.Id.ToString();
                }
                else
                {
                    // An empty value makes GetLastNewMsgsAsync return nothing and makes
                    // EnsureConversationAsync create a conversation on the next send.
                    ConversationId = "";
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Creates a server conversation only when none is known, saves it and sets ConversationId,
        /// so a conversation comes into being on the first send. Needs currentContact, which a
        /// Connected state implies, since OpenConversationAsync must have succeeded.
        /// </summary>
        private async Task<bool> EnsureConversationAsync()
        {
            if (!string.IsNullOrEmpty(ConversationId))
                return true;

            try
            {
                var res = await cloudClient.Chat.CreateConversationAsync(ChatInboxIdentifier, currentContact.SourceId, null);
                if (!res.IsSuccess)
                {
                    return false;
                }

                ChatConversationEntity conversationEntity = new()
                {
                    Id = res.SerialObj.Id,
                    InboxId = res.SerialObj.InboxId,
                    ContackIdentifier = res.SerialObj.Contact.Identifier,
                    Status = res.SerialObj.Status,
                    InboxIdentifier = ChatInboxIdentifier,
                };
                await mStorage.Chat_Conversation_SaveAsync(conversationEntity);

                ConversationId = conversationEntity.Id.ToString();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Each server message is converted and stored only if not already present; a newly stored
        /// one not sent by the customer sets HasNews. The return value is then read back from
        /// storage, so it includes older stored messages of the same conversation as well.
        /// </summary>
        public async Task<IEnumerable<ChatLocalMessage>> GetLastNewMsgsAsync()
        {
   

            if (string.IsNullOrEmpty(ConversationId)) {
                return new List<ChatLocalMessage>();
            }

            var res = await cloudClient.Chat.GetAllChatMessagesAsync(ChatInboxIdentifier, ContactIdentifier, ConversationId);
            if (res.SerialObj != null)
            {
                foreach (var item in res.SerialObj)
                {
                    var entity = Transport.ChatMsgToLocalData(item);
                    if (await mStorage.Chat_Msg_InsertNotExistsAsync(entity))
                    {
                        if (!entity.SenderIsCustomer)
                            HasNews = true;
                    }
                }
            }

             // A value that does not parse leaves the id at 0; for example "42" reads conversation
             // 42.
             int.TryParse(ConversationId, out int conversationId);
            return await mStorage.Chat_Msg_GetAsync(ChatInboxIdentifier, conversationId);
        }
        /// <summary>
        /// Merges the fetched messages into the list; an entry newly added there and not sent by
        /// the customer also sets HasNews. The change message goes out whenever HasNews is true,
        /// including news left over from earlier and not yet read.
        /// </summary>
        public async Task RefreshMsgsAsync()
        {
            try
            {
                IEnumerable<ChatLocalMessage> res = await ChatMessageService.Instance.GetLastNewMsgsAsync();
                if (res != null)
                {
                    foreach (var item in res)
                    {
                        if (InsertMessage(item))
                        {
                            if (!item.SenderIsCustomer)
                            {
                                HasNews = true;
                            }
                        }
                        
                    }
                }
                if (HasNews)
                    SetNotificationChanged();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns null when not connected or when no conversation can be created; otherwise it
        /// returns the cloud response for the sent message.
        /// </summary>
        public async Task<CloudResponse<ChatMessage>> SendChatMsgAsync(ChatContent content)
        {
            if (ConnectState != ChatServerState.Connected)
                return null;

            if (!await EnsureConversationAsync())
                return null;

            return await cloudClient.Chat.SendChatMessagegAsync(ChatInboxIdentifier, ContactIdentifier, ConversationId, content);
        }

        public async Task<CloudResponse<ChatMessage>> SendChatAttachmentsAsync(Dictionary<string,string> pathAndNames, string content = "")
        {
            if (ConnectState != ChatServerState.Connected)
                return null;

            if (!await EnsureConversationAsync())
                return null;

            return await cloudClient.Chat.SendMessageWithAttachments(ChatInboxIdentifier, ContactIdentifier, ConversationId, pathAndNames, content);
        }
        public async Task<CloudResponse<ChatMessage>> SendChatImageAsync(Dictionary<string, string> pathAndNames, string content = "")
        {
            if (ConnectState != ChatServerState.Connected)
                return null;

            if (!await EnsureConversationAsync())
                return null;

            return await cloudClient.Chat.SendImageMessageAsync(ChatInboxIdentifier, ContactIdentifier, ConversationId, pathAndNames,content);
        }
        public async Task<CloudResponse<ChatMessage>> SendChatVideoAsync(Dictionary<string, string> pathAndNames, string content = "")
        {
            if (ConnectState != ChatServerState.Connected)
                return null;

            if (!await EnsureConversationAsync())
                return null;

            return await cloudClient.Chat.SendVideoMessageAsync(ChatInboxIdentifier, ContactIdentifier, ConversationId, pathAndNames, content);
        }
        /// <summary>
        /// Opens the conversation first, then connects the socket with the pubsub token of the
        /// contact stored under UserMail. A missing contact or empty token returns false without
        /// throwing.
        /// </summary>
        private async Task<bool> ConnectChatService()
        {
            try
            {
                var opened = await OpenConversationAsync();
                if (!opened)
                {
                    return false;
                }
                var contact = await mStorage.Chat_Contact_GetAsync(UserMail);
                if (!string.IsNullOrEmpty(contact?.PubsubToken))
                {
                    await cloudClient.ChatSocket.ConnectAsync(contact.PubsubToken, "", "");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Async void socket handler. A message the converter cannot map is dropped. Subscribers
        /// are told only when the message is new to the list or to storage, and only non-customer
        /// messages raise the news flag.
        /// </summary>
        private async void OnChatMsgReceived(MessageObject msg)
        {
            var msgEntity = Transport.MsgObjectToLocalData(msg);
            if (msgEntity is null) return;
            var isNew = await AddMessage(msgEntity);
            if (isNew)
            {
                WeakReferenceMessenger.Default.Send(msgEntity, "ChatMessageReceived");
                if (!msgEntity.SenderIsCustomer)
                {
                    HasNews = true;
                    SetNotificationChanged();
                }
            }
        }
        /// <summary>
        /// Wraps plain text with an empty echo id and goes through the same connection and
        /// conversation checks as SendChatMsgAsync.
        /// </summary>
        public async Task<CloudResponse<ChatMessage>> SendMessageAsync(string text)
        {
            var content = new ChatContent
            {
                Content = text,
                EchoId = "",
            };
            return await SendChatMsgAsync(content);
        }
        /// <summary>
        /// Counts as new if either the list or storage accepted it; for example, a message already
        /// in the list but not yet stored still returns true.
        /// </summary>
        public async Task<bool> AddMessage(ChatLocalMessage msg, bool update = false)
        {
            bool isNew = false;
            if (InsertMessage(msg, update))
                isNew = true;
            // The storage call always runs, even when the list already had the message, so storage
            // can catch up with the list.
            if (await mStorage.Chat_Msg_SaveAsync(msg, update))
                isNew = true;
            return isNew;
        }
        /// <summary>
        /// The list and the history flag are reset before storage is cleared; a storage error is
        /// ignored, so the list can be empty while stored rows remain.
        /// </summary>
        public async Task ClearLocalMsgsAsync()
        {
            messages.Clear();
            HasHistoryMessages = false;
            try
            {
                await mStorage.Chat_Msg_ClearAsync();
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Appends when the list is empty or the Id is above the last one. Otherwise it scans for
        /// an equal Id, which is replaced only when update is set and returns false, or the first
        /// larger Id, before which the message goes. Example: with Ids 3, 7, 9, inserting 5 puts it
        /// at index 1 and returns true; inserting 7 returns false.
        /// </summary>
        private bool InsertMessage(ChatLocalMessage msg, bool update = false)
        {
            if (messages.Count == 0 || msg.Id > messages[^1].Id)
            {
                messages.Add(msg);
                return true;
            }

            for (int i = 0; i < messages.Count; i++)
            {
                if (messages[i].Id == msg.Id)
                {
                    if (update)
                    {
                        messages[i] = msg;
                    }
                    return false;
                }

                if (messages[i].Id > msg.Id)
                {
                    messages.Insert(i, msg);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Storage is updated only when the message is in the in-memory list; an Id missing there
        /// changes nothing.
        /// </summary>
        public async Task UpdateMessageLocalPathAsync(int id, string localPath)
        {          
            var msg = messages.Find(x => x.Id == id);
            if (msg != null)
            {
                msg.LocalPath = localPath;
                await mStorage.LocalPath_UpdateAsync(id, localPath);
            }
        }

        /// <summary>
        /// Reads Unix seconds, shifts to local time and picks a format by age: today gives the
        /// culture's long time pattern, the current year gives month/day with hours and minutes,
        /// and older times add a two-digit year.
        /// </summary>
        public static string ConvertTimestampToDateString(long timestamp)
        {
            DateTime dateTime;
            DateTime localDateTime;
            // 将 Unix 时间戳转换为 DateTimeOffset
            var dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(timestamp);
            // 将 UTC 时间转换为本地时间
            dateTimeOffset = dateTimeOffset.ToLocalTime();
            // 获取 DateTime 对象
            dateTime = dateTimeOffset.DateTime;
            // 获取本地时区的时区信息
            var localTimeZone = TimeZoneInfo.Local;
            localDateTime = TimeZoneInfo.ConvertTime(dateTime, localTimeZone);
            // Compares the local calendar day, so a message from late yesterday shows month and
            // day even if it is only minutes old.
            if (localDateTime.Date == DateTime.Today)
            {
                return localDateTime.ToString("T");
            }
            else if (localDateTime.Year == DateTime.Today.Year)
            {
                return localDateTime.ToString("MM/dd HH:mm");
            }
            else
            {
                return localDateTime.ToString("yy/MM/dd HH:mm");
            }
        }
        /// <summary>
        /// Each unread message is marked read in memory and in storage one at a time. The flag is
        /// cleared and the change is broadcast even when nothing was unread. A storage error part
        /// way leaves earlier messages marked and HasNews unchanged.
        /// </summary>
        public async Task SetAllMessageRead()
        {
            try
            {
                foreach (var item in messages)
                {
                    if (item.isNew)
                    {
                        item.isNew = false;
                        await mStorage.Chat_Msg_SetReadAsync(item.Id);
                    }
                }
                HasNews = false;
                SetNotificationChanged();
            }
            catch (System.Exception)
            {
            }

        }
        /// <summary>
        /// Subscribers re-read HasNews on this channel; the message carries only the fixed text
        /// Changed.
        /// </summary>
        private void SetNotificationChanged()
        {
            WeakReferenceMessenger.Default.Send(new GlobalMessage("Changed"), "ChatMessageNewsChanged");
        }
        /// <summary>
        /// 判断是否在营业状态
        /// </summary>
        /// <returns>返回ture表示在营业状态</returns>
        public async Task<bool> InBusinessHours()
        {
            try
            {
                // Missing inbox info, disabled working hours, a null hour table or any error all
                // end in true, so only a configured table can report the inbox closed.
                var info = await cloudClient.Chat.GetInboxAsync(ChatInboxIdentifier);
                if (info != null && info.SerialObj != null)
                {
                    if (info.SerialObj.WorkingHoursEnabled == true)
                    {
                        string timezone = info.SerialObj.Timezone;
                        var offset = await GetTimezoneOffset(timezone);
                        var hourlist = info.SerialObj.WorkingHours;
                        if (hourlist != null)
                        {
                            return IsInWorkingHours(hourlist, offset);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {

            }
            return true;
        }
        /// <summary>
        /// Loads the table on first use; an unknown timezone name gives offset 0. If loading failed
        /// and the table is still null, the lookup throws and the catch also returns 0.
        /// </summary>
        private async Task<float> GetTimezoneOffset(string timezone)
        {
            try
            {
                if (timezoneList == null)
                {

                    await LoadTimezonedata();

                }

                float offset = new();
                if (timezoneList.Timezones.ContainsKey(timezone))
                {

                    offset = timezoneList.Timezones[timezone];
                }
                return offset;
            }
            catch (Exception e)
            {
                return 0.0f;
            }

        }
        /// <summary>
        /// Reads timezones.json from the app package and replaces the table only after the file has
        /// been read; errors leave the field as it was.
        /// </summary>
        private async Task LoadTimezonedata()
        {
            try
            {
                using var stream = await FileSystem.OpenAppPackageFileAsync("timezones.json");
                using var reader = new System.IO.StreamReader(stream);
                var json = reader.ReadToEnd();
                timezoneList = new TimezoneData();
                timezoneList.Timezones = TimezoneData.FromJson(json);

            }
            catch (Exception e)
            {
            }
        }
        public static bool IsInWorkingHours(List<WCloud.Client.Chat.Models.WorkingHour> hourlist, float offset)
        {
            // The current time is shifted by the inbox timezone's offset in hours, so the
            // working-hours table is read against the inbox's clock. For example, at +8, 20:00 UTC
            // counts as 04:00 on the next day.
            var utcNow = DateTime.Now.ToUniversalTime();
            var now = utcNow.AddHours(offset);
            // DayOfWeek counts Sunday as 0, so the hour list is indexed from Sunday and needs an
            // entry for each of the seven days.
            int dayIndex = (int)now.DayOfWeek;
            var CurrentDay = hourlist[dayIndex];
            if (CurrentDay.ClosedAllDay)
            {
                return false;
            }
            else
            {
                if (CurrentDay.OpenAllDay)
                {
                    return true;
                }
                else
                {
                    // Missing hour or minute values count as 0, so an entry without an opening
                    // time opens at midnight.
                    TimeSpan t1 = new TimeSpan(CurrentDay.OpenHour.GetValueOrDefault(), CurrentDay.OpenMinutes.GetValueOrDefault(), 0);
                    TimeSpan t2 = new TimeSpan(CurrentDay.CloseHour.GetValueOrDefault(), CurrentDay.CloseMinutes.GetValueOrDefault(), 0);
                    var t3 = now.TimeOfDay;
                    // Both ends are inclusive: with 09:00 to 18:00, exactly 18:00 still counts as
                    // open.
                    if (t3 >= t1 && t3 <= t2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Builds an anonymous object of device, app, account creation time and printer statistics
        /// for the contact's custom attributes; create_time is empty when no current user entity is
        /// loaded. The printer values are read from whatever PrinterInfo holds at the time of the
        /// call.
        /// </summary>
        private object GetUserCustomAttribute()
        {
            return new
            {
                version_string = Microsoft.Maui.Devices.DeviceInfo.VersionString,
                model_string = Microsoft.Maui.Devices.DeviceInfo.Model,
                manufacturer_string = Microsoft.Maui.Devices.DeviceInfo.Manufacturer,
                platform_string = Microsoft.Maui.Devices.DeviceInfo.Platform.ToString(),
                idiom_string = Microsoft.Maui.Devices.DeviceInfo.Idiom.ToString(),
                ip_address = LocationHelper.Location.IPAddress,
                create_time = MemoryStorage.Instance.CurrentUserEntity != null ? MemoryStorage.Instance.CurrentUserEntity.CreatedTime.ToString("yyyy-MM-dd HH:mm:ss") : "",

                DeviceName = cloudConnectionService.PrinterInfo.DeviceName,
                HardwareVersion = cloudConnectionService.PrinterInfo.HardwareVersion,
                FirmwareVersion = cloudConnectionService.PrinterInfo.FirmwareVersion,
                WifiHadwareName = cloudConnectionService.PrinterInfo.WifiHadwareName,
                WifiSerialNumber = cloudConnectionService.PrinterInfo.WifiSerialNumber,
                WifiFirmwareVersion = cloudConnectionService.PrinterInfo.WifiFirmwareVersion,
                BootCount = cloudConnectionService.PrinterInfo.BootCount,
                PrintCount = cloudConnectionService.PrinterInfo.PrintCount,
                PrintCancelCount = cloudConnectionService.PrinterInfo.PrintCancelCount,
                PrintEndCount = cloudConnectionService.PrinterInfo.PrintEndCount,
                ErrorCount = cloudConnectionService.PrinterInfo.ErrorCount,
                TotalPrintTime = cloudConnectionService.PrinterInfo.TotalPrintTime,
                TotalPrintMaterial = cloudConnectionService.PrinterInfo.TotalPrintMaterial,
                LastPrintTime = cloudConnectionService.PrinterInfo.LastPrintTime,
                LastPrintFileName = cloudConnectionService.PrinterInfo.LastPrintFileName,
                LastError = cloudConnectionService.PrinterInfo.LastError,

                ping_gateway = cloudConnectionService.PrinterInfo.ping_gateway,
                ping_server = cloudConnectionService.PrinterInfo.ping_server,
                App_Version = Microsoft.Maui.ApplicationModel.AppInfo.VersionString,
            };
        }
        /// <summary>
        /// Refreshes printer info first so the attributes carry current values, then updates the
        /// server contact. It uses the stored contact's email and name but the user entity's
        /// current phone and avatar. It returns at once when no contact was opened.
        /// </summary>
        private async void SendUserInfo()
        {
            if (currentContact == null)
                return;
            try
            {
                await cloudConnectionService.GetPrintInfo();

                var doorUser = await CallaRen.Data.MemoryStorage.Instance.UserEntity_GetByIdAsync(simpleUser.Id);
                // Same +86 rule as for contact creation, applied here without the empty check.
                var phoneNumber = doorUser.Phone.StartsWith("+") ? doorUser.Phone : "+86" + doorUser.Phone;

                var reqContact = new ChatReqContact
                {
                    Identifier = doorUser.Id,
                    Email = currentContact.Email,
                    Name = currentContact.Name,
                    PhoneNumber = phoneNumber,
                    AvatarUrl = doorUser.Avatar,
                    CustomAttributes = GetUserCustomAttribute()
                };
                
                await cloudClient.Chat.UpdateContactAsync(ChatInboxIdentifier, currentContact.SourceId, reqContact);
            }
            catch (Exception ex)
            {
            }
        }   
    }

}
