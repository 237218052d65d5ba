/*
 * A user control that loads its markup and, in its password handler, copies the sending box's
 * SecurePassword into the view model's Password or ConfirmPassword; with any other data context
 * the change is dropped.
 */
using System.Windows;
using System.Windows.Controls;
using PelvaZo.ViewModels;

namespace PelvaZo.Views
{
    public partial class TamperProtectionSetPasswordView : UserControl
    {
        public TamperProtectionSetPasswordView()
        {
            InitializeComponent();
        }

        /// <summary>Password boxes cannot be bound, so both passwords are handed on here.</summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is TamperProtectionSetPasswordViewModel viewModel)
            {
                // Any sender other than PasswordInput is treated as the confirmation box.
                if (sender == PasswordInput)
                {
                    viewModel.Password = PasswordInput.SecurePassword;
                }
                else
                {
                    viewModel.ConfirmPassword = ConfirmPasswordInput.SecurePassword;
                }
            }
        }
    }
}
