using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class EventLogView : UserControl
    {
        public EventLogView()
        {
            InitializeComponent();
        }
    }
}
