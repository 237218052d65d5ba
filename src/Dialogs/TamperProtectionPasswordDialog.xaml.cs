using System.Windows;
using System.Windows.Controls;
using PelvaZo.ViewModels;

namespace PelvaZo.Dialogs
{
    public partial class TamperProtectionPasswordDialog : UserControl
    {
        public TamperProtectionPasswordDialog()
        {
            InitializeComponent();
        }

        // A PasswordBox does not bind: each change hands the view model a copy of the typed password.
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is TamperProtectionPasswordDialogViewModel viewModel)
            {
                viewModel.Password = PasswordInput.SecurePassword;
            }
        }
    }
}
