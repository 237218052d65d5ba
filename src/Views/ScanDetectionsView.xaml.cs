/*
 * Code-behind of the scan detections view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanDetectionsView : UserControl
    {
        public ScanDetectionsView()
        {
            InitializeComponent();
        }
    }
}
