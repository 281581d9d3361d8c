using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
    /// <summary>
    /// Interaction logic for InstantaneousValueView.xaml
    /// </summary>
    public partial class InstantaneousValueView : UserControl
    {
        /// <summary>
        /// The XAML's x:Class uses ValnoDor.Views.Shared despite the Controls folder, so both
        /// namespaces must stay equal.
        /// </summary>
        public InstantaneousValueView()
        {
            InitializeComponent();
        }
    }
}
