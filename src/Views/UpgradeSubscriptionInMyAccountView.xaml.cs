/*
 * A user control that only loads its markup content when it is constructed.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class UpgradeSubscriptionInMyAccountView : UserControl
    {
        public UpgradeSubscriptionInMyAccountView()
        {
            InitializeComponent();
        }
    }
}
