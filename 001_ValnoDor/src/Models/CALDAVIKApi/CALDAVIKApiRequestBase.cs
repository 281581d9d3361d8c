/*
 * Sends a request to the CALDAVIK API and parses the reply, with each subclass supplying a
 * resource path and the properties that form the body. Execute runs these steps in order: it
 * checks the Required-derived attributes, builds headers from properties marked with Header,
 * serializes the whole object as the JSON body, sends it through the shared RestClient, and parses
 * the reply into a CALDAVIKApiResult<T>. Types marked CALDAVIKUnathorized, or inheriting that
 * mark, skip both the XAuthToken and XUserId checks and those two headers.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using RestSharp;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.Models.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;

namespace ValnoDor.Models.CALDAVIKApi
{
    public abstract class CALDAVIKApiRequestBase
    {
        private string _baseUrl;

        [JsonIgnore]
        [Required]
        protected abstract string ApiResource { get; }

        [JsonIgnore]
        public string BaseUrl
        {
            get
            {
                // The URL is read from app settings on first use and cached. If the key is
                // missing, it stays null and is read again on every access.
                return _baseUrl ?? (_baseUrl = ConfigurationManager.AppSettings["CALDAVIKApiUrl"]);
            }
        }

        [Header("X-Auth-Token")]
        [JsonIgnore]
        public virtual string XAuthToken { get; protected set; }

        [Header("X-User-Id")]
        [JsonIgnore]
        public virtual string XUserId { get; protected set; }

        [JsonIgnore]
        protected RestClient RestClient { get; set; }

        /// <summary>
        /// Json.NET serializes this non-public property because it carries JsonProperty, so every
        /// request body includes "app".
        /// </summary>
        [JsonProperty(PropertyName = "app")]
        protected string App { get => "3DForcePlates"; }

        public CALDAVIKApiRequestBase()
        {
            // A RestClient from the container is used first, so requests can share one client.
            // BaseUrl is read only when the container yields null.
            this.RestClient = IoC.Get<RestClient>() ?? new RestClient(this.BaseUrl);
        }


        /// <summary>
        /// The given URL replaces the configured one for this instance, and the instance gets its
        /// own client.
        /// </summary>
        public CALDAVIKApiRequestBase(string baseUrl)
        {
            _baseUrl = baseUrl;
            RestClient = new RestClient(baseUrl);
        }

        protected CALDAVIKApiRequestBase(RestClient restClient)
        {
            RestClient = restClient;
        }

        public virtual CALDAVIKApiResult<T> Execute<T>(Method method = Method.POST)
        {
            var request = new RestRequest(ApiResource, method)
            {
                JsonSerializer = IoC.Get<RestSharp.Serializers.ISerializer>()
            };

            // Validation runs first, so a missing header value is reported with its member name.
            // Otherwise AddHeaders would throw a bare ArgumentException.
            ValidateObject();
            AddHeaders(request);

            request.AddJsonBody(this);
            var response = RestClient.Execute<CALDAVIKApiResult<T>>(request);

            // A status of 0 means no HTTP response arrived at all. This is raised as a connection
            // failure rather than parsed.
            if (response.StatusCode == 0)
            {
                throw new ConnectionFailedException();
            }

            // Non-OK replies are logged but still parsed, so the server's status and message reach
            // the caller.
            if (response.StatusCode != HttpStatusCode.OK)
                DebugHelpers.Log(response, EventLogEntryType.Error);

            var result = new CALDAVIKApiResult<T>();
            // A body that is not valid JSON is logged, and an empty result is returned whose
            // Success is false; so is an empty body, which deserializes to null.
            try
            {
                result = JsonConvert.DeserializeObject<CALDAVIKApiResult<T>>(response.Content) ?? result;
            }
            catch (Exception)
            {
                DebugHelpers.Log(response, EventLogEntryType.Error);
            }

            return result;
        }

        private void ValidateObject()
        {
            var results = new List<ValidationResult>();
            var validationContext = new ValidationContext(this);

            // With validateAllProperties left false, only RequiredAttribute and its subclasses are
            // checked. This covers HeaderAttribute and SetOptionalIfEqualAttribute.
            Validator.TryValidateObject(this, validationContext, results);


            if (GetType().IsDefined(typeof(CALDAVIKUnathorizedAttribute), true))
            {
                results.RemoveAll(vr => vr.MemberNames.Contains("XAuthToken"));
                results.RemoveAll(vr => vr.MemberNames.Contains("XUserId"));
            }

            // All failures are joined into one message, for example "Email: The Email field is
            // required.;\nPhone: ...", separated by a semicolon and newline.
            if (results.Count > 0)
                throw new Exception(results.Select(x => x.MemberNames.FirstOrDefault() + ": " + x.ErrorMessage)
                                    .Aggregate((a, b) => a + ";\n" + b));
        }

        private void AddHeaders(RestRequest request)
        {
            // Only public properties are scanned, so a Header mark on a non-public property adds
            // no header.
            IEnumerable<PropertyInfo> headers = GetType()
                .GetProperties()
                .Where(p => p.IsDefined(typeof(HeaderAttribute), false));

            if (GetType().IsDefined(typeof(CALDAVIKUnathorizedAttribute), true))
            {
                headers = headers.Where(h => h.Name != nameof(XAuthToken)
                                          && h.Name != nameof(XUserId));
            }

            foreach (var headerProp in headers)
            {
                var attribute = headerProp.GetCustomAttributes(typeof(HeaderAttribute), false)
                    .SingleOrDefault() as HeaderAttribute;

                // A header value that is null or not a string throws ArgumentException, so every
                // sent header carries a string value.
                request.AddHeader(attribute?.Name,
                                  headerProp.GetValue(this) as string ?? throw new ArgumentException());
            }
        }
    }
}
