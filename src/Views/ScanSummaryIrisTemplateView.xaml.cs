/*
 * Code-behind of the Iris scan summary template view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanSummaryIrisTemplateView : UserControl
    {
        public ScanSummaryIrisTemplateView()
        {
            InitializeComponent();
        }
    }
}
