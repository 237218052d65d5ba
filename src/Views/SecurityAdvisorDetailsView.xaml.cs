/*
 * A user control whose code does nothing beyond loading its markup.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorDetailsView : UserControl
    {
        public SecurityAdvisorDetailsView()
        {
            InitializeComponent();
        }
    }
}
