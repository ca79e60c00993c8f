// Stand-in for the maker's cloud SDK WCloud.Client (not to be had): the chat socket. Connected
// with a contact's pubsub token, it receives every new message of that contact's conversations
// from the in-process ChatServer and raises MessagesReceived for each, one after another, off the
// sender's thread, as a socket's receive loop would.
using WCloud.Client.Chat.Models;

namespace WCloud.Client.Chat;

public class ChatSocketClient
{
    private readonly object queueGate = new();
    private Task delivery = Task.CompletedTask;

    internal string PubsubToken { get; set; }

    public event Action<MessageObject> MessagesReceived;

    /// <summary>
    /// Connecting again replaces the token. The app passes empty strings for the other two
    /// arguments; the in-process server does not use them.
    /// </summary>
    public Task ConnectAsync(string pubsubToken, string accountId, string userId)
    {
        ChatServer.Connect(this, pubsubToken);
        return Task.CompletedTask;
    }

    public Task Disconnect()
    {
        ChatServer.Disconnect(this);
        return Task.CompletedTask;
    }

    internal void Deliver(MessageObject message)
    {
        lock (queueGate)
        {
            delivery = delivery.ContinueWith(_ => MessagesReceived?.Invoke(message), TaskScheduler.Default);
        }
    }
}
