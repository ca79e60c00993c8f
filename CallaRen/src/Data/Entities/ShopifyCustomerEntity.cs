using SQLite;
using System;

namespace CallaRen.Data.Entities
{
    public class ShopifyCustomerEntity
    {
        [PrimaryKey]
        public string Email { get; set; }
        public string Phone{ get; set; }
        public string Id{ get; set; }
        public string CartId { get; set; }
        public string AccessToken { get; set; }
        public string ExpiresAt { get; set; }

        public bool IsTokenValid()
        {
            if (string.IsNullOrWhiteSpace(AccessToken))
            {
                return false;
            }

            // Parse throws on a null or malformed ExpiresAt. The parsed value is turned to UTC and
            // compared with UTC now.
            DateTime expirationDateTime = DateTime.Parse(ExpiresAt).ToUniversalTime();
            return expirationDateTime > DateTime.UtcNow;
        }
    }
}
