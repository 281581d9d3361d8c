using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls
{
    /// <summary>
    /// Interaction logic for AddClientView.xaml
    /// </summary>
    public partial class AddClientView : UserControl
    {
        public AddClientView()
        {
            // Renaming any x:Name in the XAML breaks its Caliburn.Micro binding to the view model.
            InitializeComponent();
        }
    }
}
