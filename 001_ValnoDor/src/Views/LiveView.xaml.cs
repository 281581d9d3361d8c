/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views
{
    public partial class LiveView : UserControl
    {
        public LiveView()
        {
            InitializeComponent();
        }
    }
}
