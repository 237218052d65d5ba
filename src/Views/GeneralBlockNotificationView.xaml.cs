/*
 * Code-behind of the general block notification view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class GeneralBlockNotificationView : UserControl
    {
        public GeneralBlockNotificationView()
        {
            InitializeComponent();
        }
    }
}
