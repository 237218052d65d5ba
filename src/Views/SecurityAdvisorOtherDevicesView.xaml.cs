/*
 * A user control that only loads its markup content when constructed.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorOtherDevicesView : UserControl
    {
        public SecurityAdvisorOtherDevicesView()
        {
            InitializeComponent();
        }
    }
}
