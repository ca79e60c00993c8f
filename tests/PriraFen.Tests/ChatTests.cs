/*
 * Runs the app's support-chat service end to end against the in-process chat server, as a user
 * with a new random id for each test. InitializeAsync listens for the service's state and
 * received-message broadcasts, then writes that user's session and profile into the shared
 * storage. The tests connect through the shared service and check what reaches storage, the socket
 * and those listeners. DisposeAsync disconnects, clears local messages, resets the inbox's working
 * hours and puts back the user who was signed in before. The service and storage are process-wide,
 * so the tests rely on running one at a time.
 */
using CallaRen;
using CallaRen.Data;
using CallaRen.Data.Entities;
using CallaRen.Data.Transport;
using CallaRen.Models;
using CallaRen.Services;
using CommunityToolkit.Mvvm.Messaging;
using WCloud.Client;
using WCloud.Client.Chat;
using WCloud.Client.Chat.Models;

namespace PriraFen.Tests;

/// <summary>
/// The support chat through the app's ChatMessageService, each test as a newly signed-in user, against
/// the SDK's in-process chat server.
/// </summary>
public class ChatTests : IAsyncLifetime
{
    /// <summary>
    /// Storage lookups below use this identifier, so the service's contacts, conversations and
    /// messages must be filed under it.
    /// </summary>
    private const string Inbox = "YOUR_CHAT_INBOX_IDENTIFIER";
    /// <summary>
    /// Filled by messenger callbacks, which can run off the test's thread, so every access locks
    /// the list.
    /// </summary>
    private readonly List<string> states = new();
    private readonly List<ChatLocalMessage> received = new();
    private readonly MemoryStorage storage;
    private ChatMessageService chat;
    private UserSimpleInfo formerUser;
    private string userId, email;

    public ChatTests()
    {
        PlatformHost.Boot();
        storage = MemoryStorage.Instance;
    }

    public async Task InitializeAsync()
    {
        chat = ChatMessageService.Instance;
        WeakReferenceMessenger.Default.Register<GlobalMessage, string>(this, "ChatMessage_State", (_, m) => { lock (states) states.Add(m.Message); });
        WeakReferenceMessenger.Default.Register<ChatLocalMessage, string>(this, "ChatMessageReceived", (_, m) => { lock (received) received.Add(m); });
        await storage.WaitForDBInitializationAsync();
        formerUser = storage.UserSimpleInfo_Get();
        // A new random user per test, so records that earlier tests left in the chat server's
        // folder never match this contact.
        userId = Guid.NewGuid().ToString("N");
        email = $"{userId}@example.com";
        // Connect needs both the session and the profile; the last test shows it failing when the
        // profile is missing.
        storage.UserSimpleInfo_Update(new UserSimpleInfo { Id = userId, Token = "token", RefreshToken = "refresh" });
        await storage.UserEntity_Update(new UserEntity { Id = userId, Email = email, Name = "Chat Tester", Phone = "13800000000", CreatedTime = DateTime.Now });
    }

    public async Task DisposeAsync()
    {
        // Stop listening first, then disconnect whatever service is Instance now and restore and
        // reset the one taken at start, so the next test begins unconnected and with no local
        // messages.
        WeakReferenceMessenger.Default.UnregisterAll(this);
        await ChatMessageService.Instance.DisconnectChatServer();
        ChatMessageService.Instance = chat;
        await chat.DisconnectChatServer();
        await chat.ClearLocalMsgsAsync();
        // Working hours off and every day open all day, so InBusinessHours is true again for the
        // next test.
        ChatServer.SetWorkingHours(Inbox, false, "UTC", Enumerable.Repeat(new WorkingHour { OpenAllDay = true }, 7).ToList());
        if (formerUser?.Id == null) storage.UserSimpleInfo_Clear();
        storage.UserSimpleInfo_Update(formerUser);
        await storage.UserEntity_GetByIdAsync(formerUser?.Id);
    }

    private static async Task WaitUntil(Func<bool> done)
    {
        // Polls every 50 ms for up to 100 rounds, about five seconds, and then asserts: socket
        // pushes reach the listeners on another thread after the send has returned.
        for (int i = 0; i < 100 && !done(); i++) await Task.Delay(50);
        Assert.True(done());
    }

    private int ReceivedCount() { lock (received) return received.Count; }

    [Fact]
    public async Task Connect_CreatesAndStoresContact_OpensTheContactsConversation()
    {
        Assert.True(await chat.EnsureInitializedAsync(email));
        Assert.Equal(ChatServerState.Connected, chat.ConnectState);
        // The state broadcasts arrive in connect order, and a first connect raises exactly these
        // three.
        lock (states) Assert.Equal(new[] { "Initializing", "Connecting", "Connected" }, states);
        var contact = await storage.Chat_Contact_GetAsync(userId, Inbox);
        Assert.Equal(email, contact.Email);
        Assert.Equal(contact.SourceId, chat.ContactIdentifier);
        // A first connect opens no conversation; the agent-reply test shows that sending a message
        // gives one.
        Assert.Equal("", chat.ConversationId);

        // The contact opens a conversation elsewhere; the next connect opens that one and stores it.
        var opened = (await new WCloudClient().Chat.CreateConversationAsync(Inbox, contact.SourceId, null)).SerialObj;
        // The contact was created with the user's id as its Identifier.
        Assert.Equal(userId, opened.Contact.Identifier);
        await chat.DisconnectChatServer();
        Assert.True(await chat.EnsureInitializedAsync(email));
        // Reconnecting finds the conversation opened from the other client and adopts it instead
        // of staying without one.
        Assert.Equal(opened.Id.ToString(), chat.ConversationId);
        Assert.Contains(await storage.Chat_Conversation_GetAsync(Inbox), c => c.Id == opened.Id && c.ContackIdentifier == userId);
    }

    [Fact]
    public async Task Send_TextFileImageVideo_ComeBackThroughTheSocket_AndNullWhenNotConnected()
    {
        Assert.True(await chat.EnsureInitializedAsync(email));
        var dir = Directory.CreateDirectory(Path.Combine(PlatformHost.DataDirectory, "chat-" + userId)).FullName;
        // Each file holds three bytes, which is the FileSize checked below.
        string Make(string name) { var path = Path.Combine(dir, name); File.WriteAllBytes(path, new byte[] { 1, 2, 3 }); return path; }

        var sent = new[]
        {
            await chat.SendMessageAsync("hello"),
            await chat.SendChatAttachmentsAsync(new() { [Make("report 1.pdf")] = "report 1.pdf" }),
            await chat.SendChatImageAsync(new() { [Make("photo.png")] = "photo.png" }),
            await chat.SendChatVideoAsync(new() { [Make("clip.mp4")] = "clip.mp4" }),
        };
        Assert.All(sent, r => Assert.True(r.IsSuccess));
        await WaitUntil(() => ReceivedCount() == 4);
        List<ChatLocalMessage> got;
        // Sorted by Id because message ids rise with each send, so the received list lines up with
        // the send order.
        lock (received) got = received.OrderBy(m => m.Id).ToList();
        Assert.Equal(sent.Select(r => r.SerialObj.Id), got.Select(m => m.Id));
        Assert.Equal(new[] { AppMessageType.Text, AppMessageType.File, AppMessageType.Image, AppMessageType.Video }, got.Select(m => m.MessageType));
        // File messages carry the uploaded name as Text. "report 1.pdf" is stored under a URL with
        // "%20" and comes back with its space.
        Assert.Equal(new[] { "hello", "report 1.pdf", "photo.png", "clip.mp4" }, got.Select(m => m.Text));
        Assert.Equal(3, got[1].FileSize);
        Assert.All(got, m => Assert.True(m.SenderIsCustomer));

        await chat.DisconnectChatServer();
        // Once disconnected, a send returns null rather than a failed response.
        Assert.Null(await chat.SendMessageAsync("offline"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task AgentReply_SetsNews_MarkAllReadClearsItAndTheStoredMarks()
    {
        Assert.True(await chat.EnsureInitializedAsync(email));
        await chat.SendMessageAsync("help");
        // An agent's reply into the same conversation, pushed over the socket like the user's own
        // message; two arrivals are awaited below.
        var reply = ChatServer.Reply(int.Parse(chat.ConversationId), "How can we help?");
        // HasNews is set by the agent's message.
        await WaitUntil(() => ReceivedCount() == 2 && chat.HasNews);
        var local = chat.GetMessages().Single(m => m.Id == reply.Id);
        Assert.Equal("How can we help?", local.Text);
        Assert.False(local.SenderIsCustomer);
        Assert.True(local.isNew);

        await chat.SetAllMessageRead();
        Assert.False(chat.HasNews);
        // Both the user's message and the reply are stored, and marking all read clears isNew on
        // each stored copy too.
        var stored = await storage.Chat_Msg_GetAsync(Inbox, 0);
        Assert.Equal(2, stored.Count);
        Assert.All(stored, m => Assert.False(m.isNew));

        // A message of another conversation in the inbox stays out of this conversation's.
        await storage.Chat_Msg_SaveAsync(new ChatLocalMessage { Id = reply.Id + 1000, InboxIdentifier = Inbox, ConversationId = reply.ConversationId + 1 }, false);
        Assert.Equal(stored.Select(m => m.Id), (await chat.GetLastNewMsgsAsync()).Select(m => m.Id));
    }

    [Fact]
    public async Task Restart_FindsHistoryAndConversation_SendsOn_ClearRemovesIt()
    {
        Assert.True(await chat.EnsureInitializedAsync(email));
        await chat.SendMessageAsync("one");
        await chat.SendMessageAsync("two");
        await WaitUntil(() => ReceivedCount() == 2);
        await chat.DisconnectChatServer();

        // A restart: a new service over the same storage, and the chat-server stand-in loading
        // its folder anew.
        ChatServer.Folder = ChatServer.Folder;
        // Re-setting Folder makes the server reload its records from disk, and the new service
        // works over the same storage, as after an app restart.
        var restarted = new ChatMessageService();
        await restarted.WaitForHistoryCheckAsync();
        // Stored history is what makes the restarted service ask to initialize on its own.
        Assert.True(restarted.ShouldAutoInitialize);
        Assert.True(await restarted.EnsureInitializedAsync(email));
        Assert.Equal(chat.ConversationId, restarted.ConversationId);
        Assert.True((await restarted.SendMessageAsync("three")).IsSuccess);
        await WaitUntil(() => ReceivedCount() == 3);
        // The two messages sent before the restart come from storage, and the third from the new
        // connection, all in order.
        Assert.Equal(new[] { "one", "two", "three" }, restarted.GetMessages().Select(m => m.Text));

        await restarted.ClearLocalMsgsAsync();
        Assert.Empty(restarted.GetMessages());
        // Clearing removes the messages from storage as well as from the service's list.
        Assert.Empty(await storage.Chat_Msg_GetAsync(Inbox, 0));
    }

    [Theory]
    [InlineData(true, "closed", false, "Asia/Shanghai", 8)]
    [InlineData(true, "open", true, "Asia/Shanghai", 8)]
    [InlineData(true, "inside", true, "Asia/Shanghai", 8)]
    [InlineData(true, "outside", false, "Asia/Shanghai", 8)]
    [InlineData(false, "closed", true, "Asia/Shanghai", 8)]
    [InlineData(true, "inside", true, "America/New_York", -5)]
    public async Task WorkingHours_InBusinessHoursReadsTheInboxAtItsOffset(bool enabled, string day, bool open, string timezone, int offset)
    {
        // The current hour in the inbox's zone. With offset 8 and 02:00 UTC it is 10.
        var hour = DateTime.UtcNow.AddHours(offset).Hour;
        // At hour 10, "inside" opens 10:00 and closes 11:59; "outside" is 12:00 to 12:30, two
        // hours ahead, wrapping past midnight through % 24. The wide inside window still holds if
        // New York runs at -4 in summer time, since the real hour is then 11.
        var hours = day switch
        {
            "closed" => new WorkingHour { ClosedAllDay = true },
            "open" => new WorkingHour { OpenAllDay = true },
            "inside" => new WorkingHour { OpenHour = hour, OpenMinutes = 0, CloseHour = hour + 1, CloseMinutes = 59 },
            _ => new WorkingHour { OpenHour = (hour + 2) % 24, OpenMinutes = 0, CloseHour = (hour + 2) % 24, CloseMinutes = 30 },
        };
        // The same entry for all seven days, so the weekday of the run does not matter.
        ChatServer.SetWorkingHours(Inbox, enabled, timezone, Enumerable.Repeat(hours, 7).ToList());
        // With working hours disabled the inbox counts as open even on a day closed all day.
        Assert.Equal(open, await chat.InBusinessHours());
    }

    [Theory]
    [InlineData(1, "hi", "video", AppMessageType.Text, "hi")]
    [InlineData(1, "", "image/png", AppMessageType.Image, "a b.png")]
    [InlineData(0, null, "video", AppMessageType.Video, "a b.png")]
    [InlineData(0, "", "file", AppMessageType.File, "a b.png")]
    [InlineData(1, "", "audio", null, null)]
    [InlineData(3, "system", "file", null, null)]
    public void Transport_TextWins_FirstAttachmentTypes_UnknownDropped(int messageType, string content, string fileType, AppMessageType? type, string text)
    {
        // Only the first attachment decides the result: other.txt appears in no expected row.
        var msg = new ChatMessage
        {
            Id = 7,
            MessageType = messageType,
            Content = content,
            Sender = new ChatSender { Name = "Agent", Type = "user" },
            Attachments = new()
            {
                new ChatAttachment { FileType = fileType, DataUrl = "file:///uploads/a%20b.png", FileSize = 3 },
                new ChatAttachment { FileType = "file", DataUrl = "file:///uploads/other.txt" },
            },
        };
        // Type 1 text wins over any attachment; empty or null text takes the first attachment's
        // type ("image/png" counts as an image) and its unescaped file name; "audio" and message
        // type 3 give null.
        var local = Transport.ChatMsgToLocalData(msg);
        Assert.Equal(type, local?.MessageType);
        Assert.Equal(text, local?.Text);
    }

    [Fact]
    public async Task Connect_WithoutTheUsersRecord_FailsDisconnected()
    {
        // A session whose user has no profile record: connect fails, leaving the service
        // disconnected with initialization marked failed.
        storage.UserSimpleInfo_Update(new UserSimpleInfo { Id = "no-such-user" });
        Assert.False(await chat.EnsureInitializedAsync(email));
        Assert.Equal(ChatServerState.Disconnected, chat.ConnectState);
        Assert.Equal(ChatMessageService.InitializationState.Failed, chat.InitState);
        // The last state broadcast is the service's disconnected text, spelled as the service
        // sends it.
        lock (states) Assert.Equal("Disonnected", states[^1]);
    }
}
