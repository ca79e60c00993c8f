using SQLite;

namespace CallaRen.Models
{
    /// <summary>
    /// A chat message as the app keeps and shows it, one row per server message id. A new message
    /// starts unread.
    /// </summary>
    public class ChatLocalMessage
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string InboxIdentifier { get; set; }
        public int ConversationId { get; set; }
        public AppMessageType MessageType { get; set; }
        public string ContentType { get; set; }
        /// <summary>The message text, or the attachment's file name.</summary>
        public string Text { get; set; }
        /// <summary>Unix seconds.</summary>
        public long CreatedAt { get; set; }
        public string Time { get; set; }
        public string SenderName { get; set; }
        public string SenderImage { get; set; }
        public bool SenderIsCustomer { get; set; }
        public string DonwloadUrl { get; set; }
        public long FileSize { get; set; }
        public string Thumbnail { get; set; }
        public string LocalPath { get; set; }
        public bool isNew { get; set; } = true;
    }
}
