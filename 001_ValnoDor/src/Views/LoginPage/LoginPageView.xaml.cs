using System.Windows;
using System.Windows.Controls;

namespace ValnoDor.Views.LoginPage
{
    public partial class LoginPageView : UserControl
    {
        public LoginPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox has no bindable password, so it is handed over as in RegisterView.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
                ((dynamic)DataContext).Password = ((PasswordBox)sender).Password;
        }
    }
}
