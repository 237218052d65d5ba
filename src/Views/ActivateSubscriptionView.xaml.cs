using System.Windows;
using System.Windows.Controls;
using PelvaZo.ViewModels;

namespace PelvaZo.Views
{
    public partial class ActivateSubscriptionView : UserControl
    {
        public ActivateSubscriptionView()
        {
            InitializeComponent();
        }

        // A PasswordBox cannot be bound: its secure password is handed on as the user types.
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ActivateSubscriptionViewModel viewModel)
            {
                viewModel.Password = PasswordBox.SecurePassword;
            }
        }
    }
}
