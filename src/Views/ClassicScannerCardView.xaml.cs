using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicScannerCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which lays out the scanner card.
        /// </summary>
        public ClassicScannerCardView()
        {
            InitializeComponent();            
        }        
    }
}
