/*
 * Code-behind of the protection settings view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ProtectionSettingsView : UserControl
    {
        public ProtectionSettingsView()
        {
            InitializeComponent();
        }
    }
}
