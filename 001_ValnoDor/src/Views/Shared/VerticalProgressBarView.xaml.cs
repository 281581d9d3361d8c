/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
    public partial class VerticalProgressBarView : UserControl
    {
        public VerticalProgressBarView()
        {
            InitializeComponent();
        }
    }
}
