/*
 * SQLite row for a chat conversation keyed by integer Id, linking an inbox and a contact by both
 * number and identifier string.
 */
using SQLite;

namespace CallaRen.Data.Entities
{
    public class ChatConversationEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Uuid { get; set; }

        public int InboxId { get; set; }

        public string InboxIdentifier { get; set; }

		public int ContactId { get; set; }

		public string ContackIdentifier { get; set; }

		public string Status { get; set; }
    }
}
