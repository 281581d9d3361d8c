/*
 * Plain data shapes for an account response, mapped to JSON keys through Newtonsoft property
 * names. AccountResult bundles the account details, device serials, plate data and user profiles.
 * Devices also offers a flat view of its nested serial-number arrays.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class AccountResult
    {
        /// <summary>
        /// Pre-creates the nested objects so they are non-null when the JSON omits those keys;
        /// Players has no default and stays null in that case.
        /// </summary>
        public AccountResult()
        {
            Account = new Account();
            Devices = new Devices();
            ThreeDualForcePlates = new Threedualforceplates();
        }

        [JsonProperty(PropertyName = "isValidated")]
        public bool IsValidated { get; set; }
        [JsonProperty(PropertyName = "account")]
        public Account Account { get; set; }
        [JsonProperty(PropertyName = "devices")]
        public Devices Devices { get; set; }
        [JsonProperty(PropertyName = "threeDualForcePlates")]
        public Threedualforceplates ThreeDualForcePlates { get; set; }
        [JsonProperty(PropertyName = "users")]
        public PlayerProfile[] Players { get; set; }
        [JsonProperty(PropertyName = "accountId")]
        public string AccountId { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
    }

    public class Account
    {
        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }
        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }
        [JsonProperty(PropertyName = "phoneCode")]
        public object PhoneCode { get; set; }
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
        [JsonProperty(PropertyName = "gender")]
        public GenderCore Gender { get; set; }
        [JsonProperty(PropertyName = "birthDate")]
        public DateTime BirthDate { get; set; }
        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }
        [JsonProperty(PropertyName = "hasPicture")]
        public bool HasPicture { get; set; }
        [JsonProperty(PropertyName = "updatedAt")]
        public DateTime? LastUpdate { get; set; }

    }

    public class Devices
    {
        [JsonProperty(PropertyName = "threeDualForcePlatesSerialsNumber")]
        public string[][] ThreeDualForcePlatesSerialsNumber { get; set; }
        /// <summary>
        /// Kept out of JSON so only the nested form is written and read.
        /// </summary>
        [JsonIgnore]
        public string[] SerialNumbers
        {
            // Flattens the groups in order, e.g. [["a","b"],["c"]] gives ["a","b","c"]; a null
            // outer array gives an empty array.
            get => ThreeDualForcePlatesSerialsNumber?.SelectMany(x => x).ToArray() ?? new string[] { };
            set
            {
                // Stores the whole assigned array as one group, so reading it back returns the
                // same items but not any earlier grouping.
                ThreeDualForcePlatesSerialsNumber = new string[][] { value };
            }
        }
    }
}
