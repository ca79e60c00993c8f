/*
 * Maps a TbDevice to a DeviceEntity row. Wrapped ids are unwrapped, and a null id object gives
 * null. Name goes to SerialNumber and Label to CustomName, Profile becomes its ToString text, and
 * a missing Active becomes false.
 */
using CallaRen.Data.Entities;
using WCloud.Client.Models;

namespace CallaRen.Data.Transport
{
    public static class DeviceTransport
    {
        public static DeviceEntity ToEntity(this TbDevice device)
        {
            // CreatedTime is read as Unix milliseconds and shifted to local wall-clock time, so 0
            // gives the Unix epoch in local time.
            DateTimeOffset createTime = DateTimeOffset.FromUnixTimeMilliseconds(device.CreatedTime);
            createTime = createTime.ToLocalTime();
            DateTime time = createTime.DateTime;

            return new DeviceEntity()
            {
                Id = device.Id?.Id,
                CustomerId = device.CustomerId?.Id,
                TenantId = device.TenantId?.Id,
                SerialNumber = device.Name,
                CustomName = device.Label,
                Type = device.Type,
                Profile = device.Profile?.ToString(),
                Active = device.Active.GetValueOrDefault(),
                CreatedTime = time
            };
        }
    }
}
