/*
 * A user control whose code does nothing beyond loading its markup.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class VPNPanelView : UserControl
    {
        public VPNPanelView()
        {
            InitializeComponent();
        }
    }
}
