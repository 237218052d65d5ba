using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class TamperProtectionSetPasswordView : UserControl
    {
        public TamperProtectionSetPasswordView()
        {
            InitializeComponent();
        }
    }
}
