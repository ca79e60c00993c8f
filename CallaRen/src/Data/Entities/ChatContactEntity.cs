/*
 * SQLite row for a chat contact keyed by the integer Id; DoorUserId and the token, email and inbox
 * fields are plain strings outside the key.
 */
using SQLite;

namespace CallaRen.Data.Entities
{
    public class ChatContactEntity
    {
        public string DoorUserId { get; set; }

        [PrimaryKey]
		public int Id { get; set; }

		public string Name { get; set; }

		public string SourceId { get; set; }

		public string PubsubToken { get; set; }

		public string Email { get; set; }

		public string PhoneNumber { get; set; }

		public string InboxIdentifier { get; set;}

    }
}
