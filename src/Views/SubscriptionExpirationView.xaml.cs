/*
 * A user control that only loads its markup content when it is constructed.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SubscriptionExpirationView : UserControl
    {
        public SubscriptionExpirationView()
        {
            InitializeComponent();
        }
    }
}
