using System.Windows.Controls;

namespace PelvaZo.Dialogs
{
    public partial class TamperProtectionPasswordDialog : UserControl
    {
        public TamperProtectionPasswordDialog()
        {
            InitializeComponent();
        }
    }
}
