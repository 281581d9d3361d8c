/*
 * Base for calls to the local REST service. A subclass supplies the resource path and may override
 * the HTTP method and the binary flag. The constructor builds a RestClient with 5-second timeouts.
 * One Execute path sends the request object itself as the JSON body, and the other sends a
 * caller-supplied body. Both validate data annotations, add headers taken from [Header] properties
 * of the request object, and wrap the outcome in ResponseBase. HasResponse is set only for a 2xx
 * status. Request bodies are written with the injected serializer, and JSON replies are read with
 * JsonConvert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.REST
{
    /// <summary>
    /// It's a base class which encapsulates creation of rest calls.
    /// It serializes request to json and deserializes to proper models.
    /// Extending class should define base url and other model properties used by request
    /// </summary>
    internal abstract class RequestBase
    {
        /// <summary>
        /// Assigned as the JsonSerializer of each RestRequest, so it controls how bodies are
        /// written; replies are parsed by JsonConvert instead.
        /// </summary>
        protected readonly ISerializer _serializer;

        [JsonIgnore]
        [Required]
        protected abstract string ApiResource { get; }

        [JsonIgnore]
        [Required]
        protected string BaseUrl { get; }

        [JsonIgnore]
        protected RestClient RestClient { get; set; }

        /// <summary>
        /// Defaults to GET; subclasses that post override it.
        /// </summary>
        [JsonIgnore]
        protected virtual Method Method => Method.GET;

        /// <summary>
        /// When true, the raw bytes become Response and OriginalResponse stays null.
        /// </summary>
        [JsonIgnore]
        protected virtual bool IsBinary => false;

        public RequestBase(string baseUrl, ISerializer serializer)
        {
            BaseUrl = baseUrl;
            _serializer = serializer;

            RestClient = new RestClient(baseUrl);
            // Both values are milliseconds, so a call gives up after 5 seconds.
            RestClient.Timeout = 5000;
            RestClient.ReadWriteTimeout = 5000;
        }


        public virtual ResponseBase<T> Execute<T>()
        {
            // Checked before any network call: T as object or byte[] passes, while T as string
            // throws.
            if (IsBinary && !CanAcceptByteResponse<T>())
            {
                throw new Exception($"Cannot assign binary response to object of {typeof(T)}");
            }

            var request = new RestRequest(ApiResource, Method)
            {
                JsonSerializer = _serializer
            };

            // Validation errors throw here before the request is sent; properties marked
            // JsonIgnore are left out of the JSON body.
            ValidateObject(this);
            AddHeaders(request, this);
            request.AddJsonBody(this);

            var response = RestClient.Execute(request);

            var toReturn = new ResponseBase<T>();
            if (!IsBinary)
{
                toReturn.OriginalResponse = response?.Content;
            }
            // Any status from 200 to 299 counts as success. For example, 404 returns with
            // HasResponse false and Response at its default value.
            if ((int)response.StatusCode / 100 != 2 && response.StatusCode != HttpStatusCode.OK)
            {
                return toReturn;
            }

            toReturn.HasResponse = true;
            // The double cast through object lets byte[] be returned as the generic T, which the
            // earlier check guarantees can accept it.
            toReturn.Response = IsBinary ? (T)(object)response.RawBytes : JsonConvert.DeserializeObject<T>(response?.Content);

            return toReturn;
        }

        protected static bool CanAcceptByteResponse<T>()
        {
            return typeof(T).IsAssignableFrom(typeof(byte[]));
        }

        /// <summary>
        /// Validates the supplied body, but reads headers from this request object, so a subclass
        /// can send a Session-Id header while posting an anonymous body.
        /// </summary>
        protected virtual ResponseBase<TOut> Execute<TOut>(object body)
        {
            var request = new RestRequest(ApiResource, Method)
            {
                JsonSerializer = _serializer
            };

            ValidateObject(body);
            AddHeaders(request, this);
            request.AddJsonBody(body);

            var response = RestClient.Execute(request);

            var toReturn = new ResponseBase<TOut>();
            if (!IsBinary)
            {
                toReturn.OriginalResponse = response.Content;
            }
            if ((int)response.StatusCode / 100 != 2 && response.StatusCode != HttpStatusCode.OK)
            {
                return toReturn;
            }

            toReturn.HasResponse = true;
            toReturn.Response = IsBinary ? (TOut)(object)response.RawBytes : JsonConvert.DeserializeObject<TOut>(response.Content);

            return toReturn;
        }

        /// <summary>
        /// Joins each failure as "Member: message", separated by ";" and a newline, into a single
        /// exception message.
        /// </summary>
        protected void ValidateObject(object toValidate)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(toValidate, new ValidationContext(toValidate), results);

            if (results.Count > 0)
            {
                throw new Exception(results.Select(x => x.MemberNames.FirstOrDefault() + ": " + x.ErrorMessage).Aggregate((a, b) => a + ";\n" + b) ?? "");
            }
        }

        /// <summary>
        /// Only properties marked with HeaderAttribute are sent; each value must be a non-null
        /// string, or ArgumentException is thrown.
        /// </summary>
        protected void AddHeaders(RestRequest request, object body)
        {
            var props = body.GetType().GetProperties().Where(p => p.IsDefined(typeof(HeaderAttribute), false));

            foreach (var prop in props)
            {
                var attribs = prop.GetCustomAttributes(typeof(HeaderAttribute), false);

                var att = attribs.SingleOrDefault() as HeaderAttribute;

                var value = prop.GetValue(body) as string ?? throw new ArgumentException();

                request.AddHeader(att?.Name, value);
            }
        }
    }

    /// <summary>
    /// Describes response model when != HttpStatus.OK
    /// </summary>
    /// 
    /// <example>
    /// {
    ///   "Error": "Some error message",
    ///   "RequestId": "some unique id"
    /// }
    /// </example>
    internal class ResponseBase
    {
        public bool HasResponse { get; set; }
        public object Response { get; set; }
        public string OriginalResponse { get; set; }
    }

    internal class ResponseBase<T> : ResponseBase
    {
        /// <summary>
        /// Hides the base object Response, so code that sees only ResponseBase reads the base
        /// property, which Execute never sets.
        /// </summary>
        public new T Response { get; set; }
    }
}
