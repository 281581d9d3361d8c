/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Replay.Controls
{
    public partial class MarkerButtonView : UserControl
    {
        public MarkerButtonView()
        {
            InitializeComponent();
        }
    }
}
