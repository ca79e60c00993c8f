/*
 * SQLite row for a chat message keyed by integer Id, with CreatedAt held as a long.
 * ContentAttributes, Sender and Attachments are plain strings, so the row holds no nested objects.
 */
using Newtonsoft.Json;
using SQLite;

namespace CallaRen.Data.Entities
{
    public class ChatMsgEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string SenderEmail { get; set; }

		public string Content { get; set; }

		public int MessageType { get; set; }

		public string ContentType { get; set; }

		public long CreatedAt { get; set; }
        
        public int ConversationId { get; set; }

		public string ContentAttributes { get; set; }

		public string Sender { get; set; }

		public string Attachments { get; set; }

		public string InboxIdentifier { get; set; }
	}
}
