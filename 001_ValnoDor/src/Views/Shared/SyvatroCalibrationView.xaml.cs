using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
    /// <summary>
    /// Interaction logic for SyvatroCalibrationView.xaml
    /// </summary>
    public partial class SyvatroCalibrationView : UserControl
    {
        public SyvatroCalibrationView()
        {
            // Creates ActiveItem and the category buttons, which Caliburn.Micro matches to view
            // model members by name.
            InitializeComponent();
        }
    }
}
