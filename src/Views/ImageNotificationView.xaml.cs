/*
 * Code-behind of the image notification view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ImageNotificationView : UserControl
    {
        public ImageNotificationView()
        {
            InitializeComponent();
        }
    }
}
