/*
 * Client row for archived clients that publishes a request naming ShowArchivedClient, instead of
 * ShowClient, with the client's id.
 */
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class SingleArchiveClientRowViewModel : SingleClientRowViewModel
    {
        public override void ShowClient()
        {
            _events.PublishOnCurrentThread(new EventEntity() { MethodName = "ShowArchivedClient", MethodParameters = new object[] { ClientId } });
        }
    }
}
