using System.Windows;
using System.Windows.Controls;
using PelvaZo.ViewModels;

namespace PelvaZo.Views
{
    public partial class GeneralSettingsView : UserControl
    {
        public GeneralSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>A password box cannot be bound, so the proxy password is handed on here.</summary>
        private void OnProxyPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is GeneralSettingsViewModel viewModel)
            {
                viewModel.ProxyPassword = ProxyPasswordBox.SecurePassword;
            }
        }
    }
}
