/*
 * A user control that only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorView : UserControl
    {
        public SecurityAdvisorView()
        {
            InitializeComponent();
        }
    }
}
