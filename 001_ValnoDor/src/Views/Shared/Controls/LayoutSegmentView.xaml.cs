using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls
{
    /// <summary>
    /// The menu's items are plain MenuItem objects, so they are drawn by the template here, each
    /// click running the item's OnTriggered.
    /// </summary>
    public partial class LayoutSegmentView : UserControl
    {
        public LayoutSegmentView()
        {
            InitializeComponent();
        }
    }
}
