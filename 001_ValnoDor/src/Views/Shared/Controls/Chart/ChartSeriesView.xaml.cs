/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Shared.Controls.Chart
{
    public partial class ChartSeriesView : UserControl
    {
        public ChartSeriesView()
        {
            InitializeComponent();
        }
    }
}
