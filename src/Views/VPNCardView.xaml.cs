using System.Windows.Controls;
using Prism.Regions;

namespace PelvaZo.Views
{
    public partial class VPNCardView : UserControl
    {
        public VPNCardView()
        {
            InitializeComponent();
            // Placed straight in the dashboards rather than navigated to, so the card starts and stops with its view.
            Loaded += (_, _) => (DataContext as INavigationAware)?.OnNavigatedTo(new NavigationContext(null, nameof(VPNCardView)));
            Unloaded += (_, _) => (DataContext as INavigationAware)?.OnNavigatedFrom(null);
        }
    }
}
