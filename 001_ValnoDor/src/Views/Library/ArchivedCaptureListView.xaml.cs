/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Library
{
    public partial class ArchivedCaptureListView : UserControl
    {
        public ArchivedCaptureListView()
        {
            InitializeComponent();
        }
    }
}
