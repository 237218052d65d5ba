/*
 * Code-behind of the scan selection view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanSelectView : UserControl
    {
        public ScanSelectView()
        {
            InitializeComponent();
        }
    }
}
