/*
 * A user control that does nothing beyond loading its markup.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class TrialExpirationView : UserControl
    {
        public TrialExpirationView()
        {
            InitializeComponent();
        }
    }
}
