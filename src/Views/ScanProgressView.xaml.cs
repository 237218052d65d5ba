/*
 * Code-behind of the scan progress view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanProgressView : UserControl
    {
        public ScanProgressView()
        {
            InitializeComponent();
        }
    }
}
