/*
 * Code-behind with no logic of its own; the constructor just loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Library.Controls
{
    public partial class SingleArchiveClientRowView : UserControl
    {
        public SingleArchiveClientRowView()
        {
            InitializeComponent();
        }
    }
}
