/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Replay.Controls
{
    public partial class SavingPopupView : UserControl
    {
        public SavingPopupView()
        {
            InitializeComponent();
        }
    }
}
