/*
 * Code-behind of the scanner card view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScannerCardView : UserControl
    {
        public ScannerCardView()
        {
            InitializeComponent();
        }
    }
}
