/*
 * Code-behind of the about view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
