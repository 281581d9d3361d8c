using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls
{
    public partial class LayoutSegmentView : UserControl
    {
        public LayoutSegmentView()
        {
            InitializeComponent();
        }
    }
}
