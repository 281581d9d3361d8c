/*
 * Code-behind with no logic of its own; the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace ValnoDor.Views.Settings
{
    public partial class LocalAccountsSettingsView : UserControl
    {
        public LocalAccountsSettingsView()
        {
            InitializeComponent();
        }
    }
}
