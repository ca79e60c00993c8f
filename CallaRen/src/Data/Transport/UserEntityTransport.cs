/*
 * Builds and refreshes UserEntity records from two server user models. TgUser supplies name,
 * storage space and id lists, and DoorUser supplies account, contact, linked-service and
 * properties fields. Both Update overloads change the entity only when its Id equals the source
 * id. Every path that changes fields ends in ParseInfo, so LoginType and the binding flags match
 * the new values. NewUserEntity takes fields from whichever model is non-null; when both are
 * given, Id and Name come from DoorUser.
 */
using CallaRen.Data.Entities;
using System;
using WCloud.Client.Models;
using WCloud.Client.Door.Models;
using Newtonsoft.Json;
using System.Web;

namespace CallaRen.Data.Transport
{
    public static class UserEntityTransport
    {
        /// <summary>
        /// Joins with commas and no spaces, so ["a","b"] gives "a,b". An empty list gives an empty
        /// string, and a null list throws.
        /// </summary>
        private static string ToEntityString(this List<string> list)
        {
            return String.Join(",", list);
        }

        /// <summary>
        /// A mismatched Id is a silent no-op. A null entity or tg throws here, since this overload
        /// has no null check.
        /// </summary>
        public static void Update(this UserEntity entity, TgUser tg)
        {
            if (entity.Id == tg.Id)
            {
                entity.Name = tg.Name;
                entity.TotalSpace = tg.TotalSpace;
                entity.UsedSpace = tg.UsedSpace;
                entity.UploadedIds = ToEntityString(tg.UploadedIds);
                entity.CollectedIds = ToEntityString(tg.CollectedIds);
                entity.LikedIds = ToEntityString(tg.CollectedIds);

                entity.ParseInfo();
            }
        }

        /// <summary>
        /// Null arguments only print a console line and return.
        /// </summary>
        public static void Update(this UserEntity entity, DoorUser du)
        {
            if (entity == null || du == null)
            {
                Console.WriteLine("Entity or TgUser is null");
                return;
            }

            if (entity.Id == du.id)
            {
                entity.Account = du.UserID;
                // Parse uses the current culture and throws on a null or malformed createdTime.
                // Account has already changed by then, and the fields below are left untouched.
                entity.CreatedTime = DateTime.Parse(du.createdTime);
                entity.CustomerId = du.customerId;
                entity.TenantId = du.tenantId;
                entity.Email = du.email;
                entity.Phone = du.phone;
                entity.Avatar = du.avatar;
                entity.Name = du.displayName;

                entity.Chatwoot = du.chatwoot;
                entity.Shopify = du.shopify;
                entity.Apple = du.apple;
                entity.Google = du.google;

                // The properties object is kept as JSON text for ParseInfo and TryGetProperty to
                // deserialize later; null properties become the text "null", which ParseInfo then
                // ignores.
                entity.Properties = JsonConvert.SerializeObject(du.properties);

                entity.ParseInfo();
            }
        }

        /// <summary>
        /// Returns null only when both inputs are null; createdTime parsing can throw on the paths
        /// that use DoorUser.
        /// </summary>
        public static UserEntity? NewUserEntity(DoorUser du, TgUser tg)
        {
            UserEntity entity = null;
            if ((du == null) && (tg == null))
            {
                return null;
            }

            if (du == null)
            {
                // TgUser only: Authenticated is set only on this path, true when TotalSpace is
                // above 0. Email, phone and service fields stay null, so ParseInfo yields
                // LoginType email with BindingEmail true.
                entity = new UserEntity
                {
                    Id = tg.Id,
                    Name = tg.Name,
                    TotalSpace = tg.TotalSpace,
                    UsedSpace = tg.UsedSpace,
                    UploadedIds = tg.UploadedIds.ToEntityString(),
                    CollectedIds = tg.CollectedIds.ToEntityString(),
                    LikedIds = tg.CollectedIds.ToEntityString(),
                    Authenticated = tg.TotalSpace > 0
                };
            }
            else if (tg == null)
            {
                // DoorUser only: storage figures and id lists keep their defaults, and
                // Authenticated stays false.
                entity = new UserEntity
                {
                    Account = du.UserID,
                    Id = du.id,
                    CustomerId = du.customerId,
                    TenantId = du.tenantId,
                    Email = du.email,
                    Phone = du.phone,
                    Avatar = du.avatar,
                    Name = du.displayName,
                    Chatwoot = du.chatwoot,
                    Shopify = du.shopify,
                    Apple = du.apple,
                    Google = du.google,
                    Properties = JsonConvert.SerializeObject(du.properties),
                    CreatedTime = DateTime.Parse(du.createdTime),
                };
            }
            else
            {
                // Both present: Id and Name come from DoorUser, so TgUser's name is dropped, and
                // Authenticated keeps its default false here too.
                entity = new UserEntity
                {
                    TotalSpace = tg.TotalSpace,
                    UsedSpace = tg.UsedSpace,
                    UploadedIds = tg.UploadedIds.ToEntityString(),
                    CollectedIds = tg.CollectedIds.ToEntityString(),
                    LikedIds = tg.CollectedIds.ToEntityString(),

                    Account = du.UserID,
                    Id = du.id,
                    CustomerId = du.customerId,
                    TenantId = du.tenantId,
                    Email = du.email,
                    Phone = du.phone,
                    Avatar = du.avatar,
                    Name = du.displayName,
                    Chatwoot = du.chatwoot,
                    Shopify = du.shopify,
                    Apple = du.apple,
                    Google = du.google,
                    Properties = JsonConvert.SerializeObject(du.properties),
                    CreatedTime = DateTime.Parse(du.createdTime),
                };
            }

            // For example, a DoorUser with both google and phone set ends with LoginType google
            // and BindingGoogle true.
            if (entity != null)
                entity.ParseInfo();

            return entity;
        }
    }
}
