/*
 * Code-behind of the alternate DNS view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AlternateDNSView : UserControl
    {
        public AlternateDNSView()
        {
            InitializeComponent();
        }
    }
}
