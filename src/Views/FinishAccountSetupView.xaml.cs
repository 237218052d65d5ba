/*
 * Code-behind of the finish-account-setup view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class FinishAccountSetupView : UserControl
    {
        public FinishAccountSetupView()
        {
            InitializeComponent();
        }
    }
}
