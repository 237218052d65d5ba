/*
 * A user control that only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class VPNSettingsView : UserControl
    {
        public VPNSettingsView()
        {
            InitializeComponent();
        }
    }
}
