/*
 * User record stored through SQLite, holding account and contact fields, storage figures, id lists
 * as strings and raw strings for linked services. ParseInfo derives LoginType and the three
 * binding flags from Google, Apple, Phone and a linked email read out of the Properties JSON. The
 * flags are stored values, not computed on read, so ParseInfo has to run again after those fields
 * change. TryGetProperty reads any other key from the same JSON on demand.
 */
using CallaRen.Helper;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using System.Web;
using System.Text.Json.Serialization;

namespace CallaRen.Data.Entities
{
    public class UserEntity : BaseEntity
    {
        public string AdditionalInfo { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string CustomerId { get; set; }
        public string TenantId { get; set; }
        public string Email { get; set; }
        public string Authority { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DeviceNotification { get; set; }
        public string Phone { get; set; }
        public string Avatar { get; set; }
        public string LocalAvatar { get; set; }
        public string MallId { get; set; }
        public bool Authenticated { get; set; }
        public long TotalSpace { get; set; }
        public long UsedSpace { get; set; }
        public string UploadedIds { get; set; }
        public string CollectedIds { get; set; }
        public string LikedIds { get; set; }
        public string Chatwoot { get; set; }
        public string Shopify { get; set; }
        public string Google { get; set; }
        public string Apple { get; set; }
        public string Properties { get; set; }
        public string LinkedEmail{ get; set; }

        public bool BindingGoogle { get; set; }
        public bool BindingApple { get; set; }
        public bool BindingEmail { get; set; }

        public string LoginType { get; set; }

        /// <summary>
        /// Priority is Google, then Apple, then phone, then email, so a user with both Google and
        /// Apple gets LoginType google and both flags true. BindingEmail is true in the email
        /// branch, and in the Google or Apple branch only when a linked email was found. The phone
        /// branch leaves all three flags false.
        /// </summary>
        public void ParseInfo()
        {
            // Runs first so LinkedEmail is current before the checks below read it.
            ParseLinkedEmail();

            // Reset here so a second call reflects only the current fields, not flags from an
            // earlier call.
            BindingGoogle = false;
            BindingApple = false;
            BindingEmail = false;

            if (!string.IsNullOrEmpty(Google))
            {
                LoginType = "google";
                BindingGoogle = true;
                if(!string.IsNullOrEmpty(LinkedEmail))
                    BindingEmail = true;
                if (!string.IsNullOrEmpty(Apple))
                    BindingApple = true;
            }
            else if (!string.IsNullOrEmpty(Apple))
            {
                LoginType = "apple";
                BindingApple = true;
                if (!string.IsNullOrEmpty(LinkedEmail))
                    BindingEmail = true;
                if (!string.IsNullOrEmpty(Google))
                    BindingGoogle = true;
            }
            else if (!string.IsNullOrEmpty(Phone))
            {
                LoginType = "phone";
            }
            else
            {
                LoginType = "email";
                BindingEmail = true;
            }
        }

        /// <summary>
        /// Properties must be a JSON object of string values. Null Properties, a parse failure or a
        /// missing key leave LinkedEmail at its earlier value. A JSON null literal yields a null
        /// dictionary, whose TryGetValue throws into the same empty catch.
        /// </summary>
        private void ParseLinkedEmail()
        {
            // Parse the Properties property and retrieve the value of the "linked_email" property 
            if (Properties != null)
            {
                try
                {
                    Dictionary<string, string> properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(Properties);
                    // Check if the dictionary contains the "linked_email" key before accessing it
                    if (properties.TryGetValue("linked_email", out string linkedEmail))
                    {
                        LinkedEmail = linkedEmail;
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Deserializes Properties on every call. The result is false, with property as an empty
        /// string, when Properties is null, unparsable or lacks the key. A key whose JSON value is
        /// null returns true with a null property.
        /// </summary>
        public bool TryGetProperty(string key, out string property)
        {
            property = "";

            // Parse the Properties property and retrieve the value of the requested key
            if (Properties != null)
            {
                try
                {
                    Dictionary<string, string> properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(Properties);

                    if (properties.TryGetValue(key, out string p))
                    {
                        property = p;
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

    }
}
