/*
 * Code-behind of the my subscription view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class MySubscriptionView : UserControl
    {
        public MySubscriptionView()
        {
            InitializeComponent();
        }
    }
}
