// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): the chat server's message
// records. MessageType 0 is from the contact, 1 from an agent; an attachment's FileType is
// "image", "video" or "file".
namespace WCloud.Client.Chat.Models;

/// <summary>A message as the chat API answers it.</summary>
public class ChatMessage
{
    public int Id { get; set; }
    public string Content { get; set; }
    public int MessageType { get; set; }
    public string ContentType { get; set; }
    /// <summary>Unix seconds.</summary>
    public long CreatedAt { get; set; }
    public int ConversationId { get; set; }
    public ChatSender Sender { get; set; }
    public List<ChatAttachment> Attachments { get; set; }
}

/// <summary>A message as the chat socket pushes it: the same record as the API answers.</summary>
public class MessageObject : ChatMessage
{
}

public class ChatSender
{
    public string Name { get; set; }
    public string AvatarUrl { get; set; }
    public string Thumbnail { get; set; }
    /// <summary>"contact" for the customer, "user" for an agent.</summary>
    public string Type { get; set; }

    public bool IsCustomer() => Type == "contact";
}

public class ChatAttachment
{
    public string FileType { get; set; }
    public string DataUrl { get; set; }
    public string ThumbUrl { get; set; }
    public long FileSize { get; set; }
}

/// <summary>The body of a text message sent by the contact.</summary>
public class ChatContent
{
    public string Content { get; set; }
    public string EchoId { get; set; }
}
