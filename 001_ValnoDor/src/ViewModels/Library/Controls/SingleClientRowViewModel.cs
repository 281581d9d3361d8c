/*
 * Row for one client in the library list. ShowClient publishes an event naming ShowClient with the
 * client id, and it is virtual so the archive row can publish a different name.
 */
using System.Windows.Media.Imaging;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class SingleClientRowViewModel : CoreViewModel
    {
        public SingleClientRowViewModel() : base(false)
        {
        }

        public int ClientId { get; set; }

        public string FullName { get; set; }
        public string Email { get; set; }
        public BitmapSource Avatar { get; set; }

        public virtual void ShowClient()
        {
            _events.PublishOnCurrentThread(new EventEntity() { MethodName = "ShowClient", MethodParameters = new object[] { ClientId } });
        }
    }
}
