/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls
{
    public partial class SyvatroValueView : UserControl
    {
        public SyvatroValueView()
        {
            InitializeComponent();
        }
    }
}
