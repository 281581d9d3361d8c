/*
 * Holds client rows grouped under one first character. The constructor leaves ClientList unset, so
 * the creator must assign it.
 */
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Library.Controls
{
    public class ClientRowCategoryViewModel : CoreViewModel
    {
        public ClientRowCategoryViewModel(char firstCharacter) : base(false)
        {
            this.FirstCharacter = firstCharacter;
        }

        public BindableCollection<SingleClientRowViewModel> ClientList { get; set; }
        public char FirstCharacter { get; set; }
    }
}
