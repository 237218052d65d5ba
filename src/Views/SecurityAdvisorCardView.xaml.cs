using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorCardView : UserControl
    {
        public SecurityAdvisorCardView()
        {
            InitializeComponent();
        }
    }
}
