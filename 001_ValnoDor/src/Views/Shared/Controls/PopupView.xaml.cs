using System.Windows;

namespace ValnoDor.Views.Shared.Controls
{
    /// <summary>
    /// A window, because PopupViewModel takes its view as one. Title and Content are bound by
    /// hand, since elements of those names would hide the window's own members.
    /// </summary>
    public partial class PopupView : Window
    {
        public PopupView()
        {
            InitializeComponent();
        }
    }
}
