/*
 * Builds a GET request against the account resource, carrying the user id and auth token the base
 * request sends. Values come either from explicit arguments or from the user registered in the IoC
 * container. Execute passes the method to the base class, which produces the typed result.
 */
using ValnoDor.ApplicationLogic;
using System;
using System.Web;
using RestSharp;
using Caliburn.Micro;

namespace ValnoDor.Models.CALDAVIKApi
{
    public class AccountRequest : CALDAVIKApiRequestBase
    {

        /// <summary>
        /// The private constructor assigns this again; the parameterless constructor leaves it as
        /// plain "account".
        /// </summary>
        protected sealed override string ApiResource { get; } = "account";

        private AccountRequest(string accountId)
        {
            if (string.IsNullOrWhiteSpace(accountId))
            {
                throw new ArgumentException("message", nameof(accountId));
            }
            XUserId = accountId;
            // For example, id "42" turns the resource into "account/42".
            ApiResource = ApiResource + "/" + accountId;
        }

        /// <summary>
        /// Chains to the private constructor, so the id is checked and the path is built before the
        /// token is checked; blank values of either throw ArgumentException.
        /// </summary>
        public AccountRequest(string accountId, string xAuthToken) : this(accountId)
        {
            if (string.IsNullOrWhiteSpace(xAuthToken))
            {
                throw new ArgumentException("message", nameof(xAuthToken));
            }

            XAuthToken = xAuthToken;
        }


        /// <summary>
        /// Prepares request from user taken from IoC container.
        /// Use only in live application
        /// </summary>
        public AccountRequest()
        {
            // Throws or fails unless an AuthenticatableUser is registered; the resource keeps no
            // id suffix here.
            var user = IoC.Get<AuthenticatableUser>();
            XAuthToken = user.XAuthToken;
            XUserId = user.ServerUserId;
        }

        public CALDAVIKApiResult<T> Execute<T>()
        {
            return base.Execute<T>(Method.GET);
        }

    }
}
