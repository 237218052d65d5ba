using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ActivateSubscriptionView : UserControl
    {
        public ActivateSubscriptionView()
        {
            InitializeComponent();
        }
    }
}
