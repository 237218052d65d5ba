/*
 * Code-behind of the latest cybersecurity news signup view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class HearLatestCybersecurityView : UserControl
    {
        public HearLatestCybersecurityView()
        {
            InitializeComponent();
        }
    }
}
