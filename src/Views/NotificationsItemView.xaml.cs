using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class NotificationsItemView : UserControl
    {
        public NotificationsItemView()
        {
            InitializeComponent();
        }
    }
}
