using System.Windows.Controls;

namespace ValnoDor.Views.Settings
{
    /// <summary>
    /// MarkersSettingsViewModel reads RainbowBar and rectangle to place the colour pickers.
    /// </summary>
    public partial class MarkersSettingsView : UserControl
    {
        public MarkersSettingsView()
        {
            InitializeComponent();
        }
    }
}
