/*
 * A user control whose constructor only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScheduleScanView : UserControl
    {
        public ScheduleScanView()
        {
            InitializeComponent();
        }
    }
}
