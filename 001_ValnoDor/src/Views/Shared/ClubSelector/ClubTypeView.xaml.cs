/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared.ClubSelector
{
    public partial class ClubTypeView : UserControl
    {
        public ClubTypeView()
        {
            InitializeComponent();
        }
    }
}
