/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Replay
{
    public partial class ReplayView : UserControl
    {
        public ReplayView()
        {
            InitializeComponent();
        }
    }
}
