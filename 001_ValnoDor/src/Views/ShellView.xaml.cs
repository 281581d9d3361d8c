/*
 * Window code-behind with no logic; the constructor only loads its XAML.
 */
using System.Windows;

namespace ValnoDor.Views
{
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
