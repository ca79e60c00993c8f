// Stand-in for the maker's chat server behind the SDK WCloud.Client (not to be had), in process:
// one store shared by every client, as the server's would be. It keeps inboxes (made on first
// use of an identifier, working hours off), contacts, their conversations and messages with
// increasing ids, and uploaded files in the Folder the host sets, so that they outlive the app:
// loaded on first use, saved after each change. It pushes every new message of a conversation to
// the sockets connected with the contact's pubsub token. The server's own side, which a test
// drives: an agent's Reply and an inbox's SetWorkingHours.
using Newtonsoft.Json;
using WCloud.Client.Chat.Models;

namespace WCloud.Client.Chat;

public static class ChatServer
{
    private sealed class ContactRecord
    {
        public string Inbox;
        public ChatContact Contact;
    }

    private sealed class ConversationRecord
    {
        public Conversation Conversation;
        public List<ChatMessage> Messages = new();
    }

    /// <summary>What the server keeps in its folder; a conversation refers to its contact's record.</summary>
    private sealed class Records
    {
        public Dictionary<string, ChatInbox> Inboxes = new();
        public List<ContactRecord> Contacts = new();
        public List<ConversationRecord> Conversations = new();
        public int LastContactId, LastConversationId, LastMessageId, LastAttachmentId;
    }

    private static readonly object gate = new();
    private static readonly List<ChatSocketClient> sockets = new();
    private static readonly JsonSerializerSettings references = new() { PreserveReferencesHandling = PreserveReferencesHandling.Objects };
    private static string folder;
    private static Records records;

    /// <summary>The server's own folder, for its records and uploads; setting it loads them anew on next use.</summary>
    public static string Folder
    {
        get => folder;
        set { lock (gate) (folder, records) = (value, null); }
    }

    private static string RecordsFile => Path.Combine(folder, "records.json");

    private static Records State => records ??= File.Exists(RecordsFile)
        ? JsonConvert.DeserializeObject<Records>(File.ReadAllText(RecordsFile), references) : new Records();

    private static void Save()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(RecordsFile, JsonConvert.SerializeObject(State, references));
    }

    /// <summary>Answers leave the server as copies, as they would over the wire.</summary>
    private static T Wire<T>(object value) =>
        value == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

    private static ChatInbox Inbox(string identifier)
    {
        if (!State.Inboxes.TryGetValue(identifier, out var inbox))
        {
            inbox = new ChatInbox
            {
                Id = State.Inboxes.Count + 1,
                Timezone = "UTC",
                WorkingHoursEnabled = false,
                WorkingHours = Enumerable.Range(0, 7).Select(_ => new WorkingHour { OpenAllDay = true }).ToList(),
            };
            State.Inboxes[identifier] = inbox;
            Save();
        }
        return inbox;
    }

    private static ChatContact FindContact(string inbox, string sourceId) =>
        State.Contacts.FirstOrDefault(r => r.Inbox == inbox && r.Contact.SourceId == sourceId)?.Contact;

    private static ConversationRecord FindConversation(string inbox, string sourceId, string conversationId)
    {
        var contact = FindContact(inbox, sourceId);
        if (contact == null || !int.TryParse(conversationId, out var id)) return null;
        return State.Conversations.FirstOrDefault(r => r.Conversation.Id == id && r.Conversation.Contact == contact);
    }

    private static void Apply(ChatContact contact, ChatReqContact req)
    {
        contact.Identifier = req.Identifier;
        contact.Name = req.Name;
        contact.Email = req.Email;
        contact.PhoneNumber = req.PhoneNumber;
        contact.AvatarUrl = req.AvatarUrl;
    }

    public static ChatInbox GetInbox(string inboxIdentifier)
    {
        lock (gate) return Wire<ChatInbox>(Inbox(inboxIdentifier));
    }

    /// <summary>The inbox's working-hour settings: seven days, Sunday first.</summary>
    public static void SetWorkingHours(string inboxIdentifier, bool enabled, string timezone, List<WorkingHour> hours)
    {
        lock (gate)
        {
            var inbox = Inbox(inboxIdentifier);
            inbox.WorkingHoursEnabled = enabled;
            inbox.Timezone = timezone;
            inbox.WorkingHours = Wire<List<WorkingHour>>(hours);
            Save();
        }
    }

    /// <summary>This server runs no campaigns: the list is empty.</summary>
    public static ChatCampaign[] GetCampaigns() => Array.Empty<ChatCampaign>();

    public static ChatContact CreateContact(string inboxIdentifier, ChatReqContact req)
    {
        lock (gate)
        {
            Inbox(inboxIdentifier);
            var contact = new ChatContact
            {
                Id = ++State.LastContactId,
                SourceId = Guid.NewGuid().ToString(),
                PubsubToken = Guid.NewGuid().ToString("N"),
            };
            Apply(contact, req);
            State.Contacts.Add(new ContactRecord { Inbox = inboxIdentifier, Contact = contact });
            Save();
            return Wire<ChatContact>(contact);
        }
    }

    public static ChatContact UpdateContact(string inboxIdentifier, string sourceId, ChatReqContact req)
    {
        lock (gate)
        {
            var contact = FindContact(inboxIdentifier, sourceId);
            if (contact == null) return null;
            Apply(contact, req);
            Save();
            return Wire<ChatContact>(contact);
        }
    }

    /// <summary>The contact's conversations, oldest first; null for an unknown contact.</summary>
    public static Conversation[] GetConversations(string inboxIdentifier, string sourceId)
    {
        lock (gate)
        {
            var contact = FindContact(inboxIdentifier, sourceId);
            if (contact == null) return null;
            return Wire<Conversation[]>(State.Conversations.Where(r => r.Conversation.Contact == contact).Select(r => r.Conversation));
        }
    }

    public static Conversation CreateConversation(string inboxIdentifier, string sourceId)
    {
        lock (gate)
        {
            var contact = FindContact(inboxIdentifier, sourceId);
            if (contact == null) return null;
            var conversation = new Conversation
            {
                Id = ++State.LastConversationId,
                InboxId = Inbox(inboxIdentifier).Id,
                Status = "open",
                Contact = contact,
            };
            State.Conversations.Add(new ConversationRecord { Conversation = conversation });
            Save();
            return Wire<Conversation>(conversation);
        }
    }

    public static ChatMessage[] GetMessages(string inboxIdentifier, string sourceId, string conversationId)
    {
        lock (gate) return Wire<ChatMessage[]>(FindConversation(inboxIdentifier, sourceId, conversationId)?.Messages);
    }

    /// <summary>
    /// The contact's message: text, or files uploaded as (name, bytes), each kept by the server
    /// and attached with its stored file's URI, its size and fileType.
    /// </summary>
    public static ChatMessage SendFromContact(string inboxIdentifier, string sourceId, string conversationId,
        string content, string fileType = null, IEnumerable<(string Name, byte[] Data)> files = null)
    {
        lock (gate)
        {
            var record = FindConversation(inboxIdentifier, sourceId, conversationId);
            if (record == null) return null;
            var contact = record.Conversation.Contact;
            var sender = new ChatSender { Name = contact.Name, AvatarUrl = contact.AvatarUrl, Type = "contact" };
            var attachments = files?.Select(f => Store(f.Name, f.Data, fileType)).ToList();
            return Add(record, 0, content, sender, attachments);
        }
    }

    /// <summary>An agent's reply into a conversation; null for an unknown conversation.</summary>
    public static ChatMessage Reply(int conversationId, string content, string agentName = "Support")
    {
        lock (gate)
        {
            var record = State.Conversations.FirstOrDefault(r => r.Conversation.Id == conversationId);
            if (record == null) return null;
            return Add(record, 1, content, new ChatSender { Name = agentName, Type = "user" }, null);
        }
    }

    private static ChatAttachment Store(string name, byte[] data, string fileType)
    {
        var id = ++State.LastAttachmentId;
        var path = Path.Combine(folder, "uploads", id.ToString(), Path.GetFileName(name));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
        var url = new Uri(path).AbsoluteUri;
        return new ChatAttachment
        {
            FileType = fileType,
            DataUrl = url,
            ThumbUrl = fileType == "image" ? url : null,
            FileSize = data.Length,
        };
    }

    private static ChatMessage Add(ConversationRecord record, int messageType, string content, ChatSender sender, List<ChatAttachment> attachments)
    {
        var message = new ChatMessage
        {
            Id = ++State.LastMessageId,
            Content = content,
            MessageType = messageType,
            ContentType = "text",
            CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ConversationId = record.Conversation.Id,
            Sender = sender,
            Attachments = attachments ?? new List<ChatAttachment>(),
        };
        record.Messages.Add(message);
        Save();
        foreach (var socket in sockets.Where(s => s.PubsubToken == record.Conversation.Contact.PubsubToken))
        {
            socket.Deliver(Wire<MessageObject>(message));
        }
        return Wire<ChatMessage>(message);
    }

    internal static void Connect(ChatSocketClient socket, string pubsubToken)
    {
        lock (gate)
        {
            socket.PubsubToken = pubsubToken;
            if (!sockets.Contains(socket)) sockets.Add(socket);
        }
    }

    internal static void Disconnect(ChatSocketClient socket)
    {
        lock (gate) sockets.Remove(socket);
    }
}
