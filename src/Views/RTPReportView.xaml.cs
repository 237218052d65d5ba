/*
 * Code-behind of the real-time protection report view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class RTPReportView : UserControl
    {
        public RTPReportView()
        {
            InitializeComponent();
        }
    }
}
