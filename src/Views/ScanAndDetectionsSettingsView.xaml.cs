/*
 * Code-behind of the scan and detections settings view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanAndDetectionsSettingsView : UserControl
    {
        public ScanAndDetectionsSettingsView()
        {
            InitializeComponent();
        }
    }
}
