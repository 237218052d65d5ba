/*
 * Code-behind of the Iris notification template view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class IrisNotificationTemplateView : UserControl
    {
        public IrisNotificationTemplateView()
        {
            InitializeComponent();
        }
    }
}
