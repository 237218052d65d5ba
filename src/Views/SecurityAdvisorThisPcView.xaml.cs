/*
 * A user control whose constructor does nothing but load its markup.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorThisPcView : UserControl
    {
        public SecurityAdvisorThisPcView()
        {
            InitializeComponent();
        }
    }
}
