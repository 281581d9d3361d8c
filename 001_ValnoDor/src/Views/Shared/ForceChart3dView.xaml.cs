/*
 * Loads the control's XAML and swallows every preview key press routed to its viewport handler, so
 * the keyboard never reaches the 3D view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValnoDor.Views.Shared
{
    /// <summary>
    /// Interaction logic for ForceChart3dView.xaml
    /// </summary>
    public partial class ForceChart3dView : UserControl
    {
        public ForceChart3dView()
        {
            InitializeComponent();
        }

        private void HelixViewport3D_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the tunnelling event handled stops normal KeyDown handlers from receiving
            // it.
            e.Handled = true;
        }
    }
}
