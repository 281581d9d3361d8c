/*
 * Copies the text of a registration form's two password boxes into a DataContext whose type is
 * known only at runtime, and shows or hides two placeholders per box. The large placeholder shows
 * while the value is empty, the small one while it has text, and both hide while the matching
 * error flag is set. When an error element's visibility changes, the same handler runs again so
 * the placeholders follow the error state.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoDor.Views.LoginPage
{
    public partial class RegisterView : UserControl
    {
        public RegisterView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // With no DataContext, the dynamic member access would fail at runtime, so nothing is
            // copied or toggled.
            if (DataContext != null)
            {
                ((dynamic)DataContext).Password = ((PasswordBox)sender).Password;
                // For example, an empty password with no error shows the large placeholder and
                // collapses the small one. Any error collapses both.
                PasswordPlaceholder.Visibility = string.IsNullOrEmpty(((dynamic)DataContext).Password) && !((dynamic)DataContext).PasswordHasError ? Visibility.Visible : Visibility.Collapsed;
                PasswordPlaceholderSmall.Visibility = !string.IsNullOrEmpty(((dynamic)DataContext).Password) && !((dynamic)DataContext).PasswordHasError ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private void PasswordConfirmationBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((dynamic)DataContext).PasswordConfirmation = ((PasswordBox)sender).Password;
                ConfirmationPlaceholder.Visibility = string.IsNullOrEmpty(((dynamic)DataContext).PasswordConfirmation) && !((dynamic)DataContext).PasswordConfirmationHasError ? Visibility.Visible : Visibility.Collapsed;
                ConfirmationPlaceholderSmall.Visibility = !string.IsNullOrEmpty(((dynamic)DataContext).PasswordConfirmation) && !((dynamic)DataContext).PasswordConfirmationHasError ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void PasswordError_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Passes the Password box as sender. The event args are null, which the handler never
            // reads.
            PasswordBox_PasswordChanged(Password, null);
        }

        private void PasswordConfirmationError_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordConfirmationBox_PasswordChanged(PasswordCorfirmation, null);
        }
    }
}
