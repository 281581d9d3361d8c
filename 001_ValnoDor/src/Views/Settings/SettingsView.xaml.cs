/*
 * Code-behind with no logic; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Settings
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
