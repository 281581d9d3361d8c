/*
 * Carries a tracker state event and keeps its Id. Setting Id also tries to parse it as a GUID.
 */
using SelviVel.Dictionaries;
using SelviVel.InternalLogic.Attributes;

namespace SelviVel.Models.WebSocket
{
    [Handles("TrackerState")]
    [InheritsProperty("Id")]
    public class TrackerStateEvent
    {
        private string _id;
        public TrackerState TrackerState { get; set; }

        public string Id
        {
            get => _id;
            // Each assignment recomputes HasParsedId. On failure, such as Id "abc", ParsedId keeps
            // its earlier value, so read it only when HasParsedId is true.
            set
            {
                _id = value;

                HasParsedId = System.Guid.TryParse(value, out var result);
                if (HasParsedId)
                    ParsedId = result;
            }
        }

        public bool HasParsedId { get; protected set; }

        public System.Guid ParsedId { get; protected set; }
    }
}
