/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
    public partial class PlayerTimerView : UserControl
    {
        public PlayerTimerView()
        {
            InitializeComponent();
        }
    }
}
