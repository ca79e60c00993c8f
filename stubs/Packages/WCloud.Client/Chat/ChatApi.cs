// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): the chat API client. Each
// call goes to the in-process ChatServer and answers as CloudResponse, IsSuccess when the server
// answered; attachments are read from their paths and uploaded under their given names.
using WCloud.Client.Chat.Models;
using WCloud.Client.Models;

namespace WCloud.Client.Chat;

public class ChatApi
{
    private static CloudResponse<T> Answer<T>(T value) where T : class =>
        new() { IsSuccess = value != null, SerialObj = value };

    public Task<CloudResponse<ChatCampaign[]>> GetAllChatCampaignsAsync() =>
        Task.FromResult(Answer(ChatServer.GetCampaigns()));

    public Task<CloudResponse<ChatInbox>> GetInboxAsync(string inboxIdentifier) =>
        Task.FromResult(Answer(ChatServer.GetInbox(inboxIdentifier)));

    public Task<CloudResponse<ChatContact>> CreateContactAsync(string inboxIdentifier, ChatReqContact contact) =>
        Task.FromResult(Answer(ChatServer.CreateContact(inboxIdentifier, contact)));

    public Task<CloudResponse<ChatContact>> UpdateContactAsync(string inboxIdentifier, string contactIdentifier, ChatReqContact contact) =>
        Task.FromResult(Answer(ChatServer.UpdateContact(inboxIdentifier, contactIdentifier, contact)));

    public Task<CloudResponse<Conversation[]>> GetAllConversationsAsync(string inboxIdentifier, string contactIdentifier) =>
        Task.FromResult(Answer(ChatServer.GetConversations(inboxIdentifier, contactIdentifier)));

    public Task<CloudResponse<Conversation>> CreateConversationAsync(string inboxIdentifier, string contactIdentifier, object customAttributes) =>
        Task.FromResult(Answer(ChatServer.CreateConversation(inboxIdentifier, contactIdentifier)));

    public Task<CloudResponse<ChatMessage[]>> GetAllChatMessagesAsync(string inboxIdentifier, string contactIdentifier, string conversationId) =>
        Task.FromResult(Answer(ChatServer.GetMessages(inboxIdentifier, contactIdentifier, conversationId)));

    public Task<CloudResponse<ChatMessage>> SendChatMessagegAsync(string inboxIdentifier, string contactIdentifier, string conversationId, ChatContent content) =>
        Task.FromResult(Answer(ChatServer.SendFromContact(inboxIdentifier, contactIdentifier, conversationId, content.Content)));

    public Task<CloudResponse<ChatMessage>> SendMessageWithAttachments(string inboxIdentifier, string contactIdentifier, string conversationId, Dictionary<string, string> pathAndNames, string content = "") =>
        UploadAsync(inboxIdentifier, contactIdentifier, conversationId, pathAndNames, content, "file");

    public Task<CloudResponse<ChatMessage>> SendImageMessageAsync(string inboxIdentifier, string contactIdentifier, string conversationId, Dictionary<string, string> pathAndNames, string content = "") =>
        UploadAsync(inboxIdentifier, contactIdentifier, conversationId, pathAndNames, content, "image");

    public Task<CloudResponse<ChatMessage>> SendVideoMessageAsync(string inboxIdentifier, string contactIdentifier, string conversationId, Dictionary<string, string> pathAndNames, string content = "") =>
        UploadAsync(inboxIdentifier, contactIdentifier, conversationId, pathAndNames, content, "video");

    /// <summary>pathAndNames maps each file's path to the name it is uploaded under.</summary>
    private static async Task<CloudResponse<ChatMessage>> UploadAsync(string inboxIdentifier, string contactIdentifier, string conversationId,
        Dictionary<string, string> pathAndNames, string content, string fileType)
    {
        var files = new List<(string Name, byte[] Data)>();
        foreach (var (path, name) in pathAndNames)
        {
            files.Add((name, await File.ReadAllBytesAsync(path)));
        }
        return Answer(ChatServer.SendFromContact(inboxIdentifier, contactIdentifier, conversationId, content, fileType, files));
    }
}
