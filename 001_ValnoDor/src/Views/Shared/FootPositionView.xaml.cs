using System.Windows.Controls;

namespace ValnoDor.Views.Shared
{
	///<summary>
	/// Interaction logic for FootPositionView.xaml
	///</summary>
	public partial class FootPositionView : UserControl
	{
        public FootPositionView()
        {
            // Creates the named elements; Caliburn.Micro binds each x:Name, such as LeftDot, to
            // the view model.
            this.InitializeComponent();
        }
    }
}
