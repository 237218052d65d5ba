/*
 * Code-behind of the download Draberia view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DownloadDraberiaView : UserControl
    {
        public DownloadDraberiaView()
        {
            InitializeComponent();
        }
    }
}
