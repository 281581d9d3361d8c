using System;
using Newtonsoft.Json.Linq;

namespace SelviVel.InternalLogic
{
    /// <summary>
    /// Reads the session id from a login answer: a bare id or {"SessionId": id}.
    /// </summary>
    internal class LoginResponseHandler
    {
        public LoginResponseHandler(string response)
        {
            var text = response?.Trim().Trim('"');
            if (text?.StartsWith("{") == true)
                text = (string)JObject.Parse(text)["SessionId"];

            Success = Guid.TryParse(text, out var result);
            ParsedSessionId = result;
        }

        public bool Success { get; }

        public Guid ParsedSessionId { get; }
    }
}
