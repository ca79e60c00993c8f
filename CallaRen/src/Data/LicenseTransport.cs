/*
 * Extension methods that convert between LicenseEntity rows and GroupLicense models by copying Id,
 * Name and Url one to one, so a round trip keeps all three. Either call throws on a null source.
 */
using CallaRen.Data.Entities;
using WCloud.Client.Models;

namespace CallaRen.Data
{
    public static class LicenseTransport
    {
        public static GroupLicense ToModel(this LicenseEntity src)
        {
            return new GroupLicense()
            {
                Id = src.Id,
                Name = src.Name,
                Url = src.Url
            };
        }

        public static LicenseEntity ToEntity(this GroupLicense src)
        {
            return new LicenseEntity()
            {
                Id = src.Id,
                Name = src.Name,
                Url = src.Url
            };
        }
    }
}
