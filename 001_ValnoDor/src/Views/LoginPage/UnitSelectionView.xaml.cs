/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.LoginPage
{
    public partial class UnitSelectionView : UserControl
    {
        public UnitSelectionView()
        {
            InitializeComponent();
        }
    }
}
