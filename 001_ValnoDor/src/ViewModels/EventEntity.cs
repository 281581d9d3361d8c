using System.Collections.Generic;

namespace ValnoDor.ViewModels
{
    /// <summary>
    /// An event that CoreViewModel.Handle turns into a call of the public method MethodName with
    /// MethodParameters.
    /// </summary>
    public class EventEntity
    {
        public string MethodName { get; set; }
        public IEnumerable<object> MethodParameters { get; set; }
    }

    /// <summary>
    /// Carries the Ids of the view models it has passed through, so none handles it twice.
    /// </summary>
    public class SenderAwareEventEntity : EventEntity
    {
        public IEnumerable<int> Senders { get; set; }
    }
}
