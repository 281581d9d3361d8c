/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Library.Controls
{
    public partial class MonthRangePickerView : UserControl
    {
        public MonthRangePickerView()
        {
            InitializeComponent();
        }
    }
}
