using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls
{
    /// <summary>
    /// Interaction logic for AskReversalView.xaml
    /// </summary>
    public partial class AskReversalView : UserControl
    {
        public AskReversalView()
        {
            // Creates the Accept button, which Caliburn.Micro wires to a view model method of that
            // name.
            InitializeComponent();
        }
    }
}
