/*
 * A user control whose constructor only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SimpleNotificationView : UserControl
    {
        public SimpleNotificationView()
        {
            InitializeComponent();
        }
    }
}
