/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls
{
    public partial class TopMenuView : UserControl
    {
        public TopMenuView()
        {
            InitializeComponent();
        }
    }
}
