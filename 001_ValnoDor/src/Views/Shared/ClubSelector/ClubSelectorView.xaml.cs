/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared.ClubSelector
{
    public partial class ClubSelectorView : UserControl
    {
        public ClubSelectorView()
        {
            InitializeComponent();
        }
    }
}
