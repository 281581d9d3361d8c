/*
 * Posts a partial setup update to the Setup resource with the session id as a header. The caller
 * assigns an object whose property names must each match a settable property of SetupStatus.
 * Execute sends that object as the JSON body and returns the deserialized BooleanResult.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using SelviVel.InternalLogic.Attributes;
using RestSharp.Serializers;

namespace SelviVel.Models.REST
{
    /// <summary>
    /// http://localhost:5000/Setup
    /// </summary>
    /// <example>
    /// {
    ///   "ClubId": 29,
    ///   "RuleSet": 0
    /// }
    /// </example>
    internal class SetupRequestPost : RequestBase
    {
        private object _propertiesToUpdate;

        public SetupRequestPost(string sessionId, string baseUrl, ISerializer serializer) : base(baseUrl, serializer)
        {
            SessionId = sessionId;
        }

        [Header("Session-Id"), JsonIgnore]
        public string SessionId { get; set; }

        [JsonIgnore]
        [Required]
        protected override string ApiResource => "Setup";

        [JsonIgnore]
        [Required]
        protected override Method Method => Method.POST;

        public BooleanResult Execute()
        {
            // Returns only the Response, which is null when the status is not 2xx; the error text
            // is discarded.
            return Execute<BooleanResult>(PropertiesToUpdate).Response;
        }

        public object PropertiesToUpdate
        {
            get { return _propertiesToUpdate; }

            set
            {
                // Example: new { ClubId = 29 } is accepted if SetupStatus has a settable ClubId.
                // Any unknown name throws before assignment, so the previous value is kept.
                foreach (var prop in value.GetType().GetProperties())
                {
                    _checkPropertyExists(prop.Name);
                }

                _propertiesToUpdate = value;
            }
        }

        private void _checkPropertyExists(string propertyName)
        {
            var exists = typeof(SetupStatus).GetProperties().Any(x => x.Name == propertyName && x.GetSetMethod() != null);

            if (!exists)
            {
                throw new ArgumentException($"Property {propertyName} does not exist in type {nameof(SetupStatus)} or cannot be set", nameof(propertyName));
            }
        }
    }
}
