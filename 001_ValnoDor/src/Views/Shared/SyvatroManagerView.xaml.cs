using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
    /// <summary>
    /// Interaction logic for SyvatroManagerView.xaml
    /// </summary>
    public partial class SyvatroManagerView : UserControl
    {
        public SyvatroManagerView()
        {
            // Underscored names such as LaunchMonitor_Status_GPS_Altitude bind to nested property
            // paths by Caliburn.Micro convention.
            InitializeComponent();
        }
    }
}
