/*
 * Maps a player profile as returned by the API. It converts an unset birth date into null on
 * assignment and reads height and weight as numbers.
 */
using Newtonsoft.Json;
using System;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class PlayerProfile
    {
        private DateTime? _birthDate;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "phoneCode")]
        public string PhoneCode { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName = "gender")]
        public GenderCore Gender { get; set; }

        [JsonProperty(PropertyName = "birthDate")]
        public DateTime? BirthDate
        {
            get => _birthDate;
            // DateTime.MinValue is stored as null. For example, a birthDate of
            // "0001-01-01T00:00:00" reads back as null, while any other date, or null itself, is
            // kept as given.
            set => _birthDate = value != DateTime.MinValue ? value : null;
        }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        /// <summary>
        /// These numeric fields become 0 when the key is absent from the reply.
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public double Height { get; set; }

        [JsonProperty(PropertyName = "weight")]
        public double Weight { get; set; }

        [JsonProperty(PropertyName = "impulseLeg")]
        public LeftRightCore ImpulseLeg { get; set; }

        [JsonProperty(PropertyName = "handed")]
        public LeftRightCore Handedness { get; set; }

        [JsonProperty(PropertyName = "shoeSize")]
        public double ShoeSize { get; set; }

        [JsonProperty(PropertyName = "golfLaterality")]
        public LeftRightCore GolfLaterality { get; set; }

        [JsonProperty(PropertyName = "hasPicture")]
        public bool HasPicture { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "updatedAt")]
        public DateTime UpdatedAt { get; set; }
    }
}
