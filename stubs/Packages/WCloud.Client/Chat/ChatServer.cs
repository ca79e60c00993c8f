// Stand-in for the maker's chat server behind the SDK WCloud.Client (not to be had), in process:
// one store shared by every client, as the server's would be. It keeps inboxes (made on first
// use of an identifier, working hours off), contacts, their conversations and messages with
// increasing ids, keeps uploaded files in a folder of its own, and pushes every new message of a
// conversation to the sockets connected with the contact's pubsub token. The server's own side,
// which a test drives: an agent's Reply and an inbox's SetWorkingHours.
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

    private static readonly object gate = new();
    private static readonly Dictionary<string, ChatInbox> inboxes = new();
    private static readonly List<ContactRecord> contacts = new();
    private static readonly List<ConversationRecord> conversations = new();
    private static readonly List<ChatSocketClient> sockets = new();
    private static readonly string uploads = Path.Combine(Path.GetTempPath(), "WCloudChatServer", Guid.NewGuid().ToString("N"));
    private static int lastContactId, lastConversationId, lastMessageId, lastAttachmentId;

    /// <summary>Answers leave the server as copies, as they would over the wire.</summary>
    private static T Wire<T>(object value) =>
        value == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

    private static ChatInbox Inbox(string identifier)
    {
        if (!inboxes.TryGetValue(identifier, out var inbox))
        {
            inbox = new ChatInbox
            {
                Id = inboxes.Count + 1,
                Identifier = identifier,
                Timezone = "UTC",
                WorkingHoursEnabled = false,
                WorkingHours = Enumerable.Range(0, 7).Select(_ => new WorkingHour { OpenAllDay = true }).ToList(),
            };
            inboxes[identifier] = inbox;
        }
        return inbox;
    }

    private static ChatContact FindContact(string inbox, string sourceId) =>
        contacts.FirstOrDefault(r => r.Inbox == inbox && r.Contact.SourceId == sourceId)?.Contact;

    private static ConversationRecord FindConversation(string inbox, string sourceId, string conversationId)
    {
        var contact = FindContact(inbox, sourceId);
        if (contact == null || !int.TryParse(conversationId, out var id)) return null;
        return conversations.FirstOrDefault(r => r.Conversation.Id == id && r.Conversation.Contact == contact);
    }

    private static void Apply(ChatContact contact, ChatReqContact req)
    {
        contact.Identifier = req.Identifier;
        contact.Name = req.Name;
        contact.Email = req.Email;
        contact.PhoneNumber = req.PhoneNumber;
        contact.AvatarUrl = req.AvatarUrl;
        contact.CustomAttributes = req.CustomAttributes;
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
                Id = ++lastContactId,
                SourceId = Guid.NewGuid().ToString(),
                PubsubToken = Guid.NewGuid().ToString("N"),
            };
            Apply(contact, req);
            contacts.Add(new ContactRecord { Inbox = inboxIdentifier, Contact = contact });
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
            return Wire<Conversation[]>(conversations.Where(r => r.Conversation.Contact == contact).Select(r => r.Conversation));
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
                Id = ++lastConversationId,
                InboxId = Inbox(inboxIdentifier).Id,
                Status = "open",
                Contact = contact,
            };
            conversations.Add(new ConversationRecord { Conversation = conversation });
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
            var sender = new ChatSender { Id = contact.Id, Name = contact.Name, AvatarUrl = contact.AvatarUrl, Type = "contact" };
            var attachments = files?.Select(f => Store(f.Name, f.Data, fileType)).ToList();
            return Add(record, 0, content, sender, attachments);
        }
    }

    /// <summary>An agent's reply into a conversation; null for an unknown conversation.</summary>
    public static ChatMessage Reply(int conversationId, string content, string agentName = "Support")
    {
        lock (gate)
        {
            var record = conversations.FirstOrDefault(r => r.Conversation.Id == conversationId);
            if (record == null) return null;
            return Add(record, 1, content, new ChatSender { Id = 1, Name = agentName, Type = "user" }, null);
        }
    }

    private static ChatAttachment Store(string name, byte[] data, string fileType)
    {
        var id = ++lastAttachmentId;
        var path = Path.Combine(uploads, id.ToString(), Path.GetFileName(name));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
        var url = new Uri(path).AbsoluteUri;
        return new ChatAttachment
        {
            Id = id,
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
            Id = ++lastMessageId,
            Content = content,
            MessageType = messageType,
            ContentType = "text",
            CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ConversationId = record.Conversation.Id,
            Sender = sender,
            Attachments = attachments ?? new List<ChatAttachment>(),
        };
        record.Messages.Add(message);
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
