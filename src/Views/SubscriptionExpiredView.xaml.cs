/*
 * A user control whose code only loads its markup content.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SubscriptionExpiredView : UserControl
    {
        public SubscriptionExpiredView()
        {
            InitializeComponent();
        }
    }
}
