/*
 * Code-behind of the detection overview view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DetectionOverviewView : UserControl
    {
        public DetectionOverviewView()
        {
            InitializeComponent();
        }
    }
}
