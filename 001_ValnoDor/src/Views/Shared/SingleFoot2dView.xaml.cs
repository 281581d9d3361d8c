using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
    /// <summary>
    /// Interaction logic for SingleFoot2dView.xaml
    /// </summary>
    public partial class SingleFoot2dView : UserControl
    {
        public SingleFoot2dView()
        {
            // Creates the Pressure host, which Caliburn.Micro binds to the view model by name.
            this.InitializeComponent();
        }
    }
}
