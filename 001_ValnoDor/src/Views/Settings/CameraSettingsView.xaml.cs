/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Settings
{
    public partial class CameraSettingsView : UserControl
    {
        public CameraSettingsView()
        {
            InitializeComponent();
        }
    }
}
