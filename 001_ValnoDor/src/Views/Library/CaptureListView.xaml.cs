/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Library
{
    public partial class CaptureListView : UserControl
    {
        public CaptureListView()
        {
            InitializeComponent();
        }
    }
}
