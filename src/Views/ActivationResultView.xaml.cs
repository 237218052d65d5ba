/*
 * Code-behind of the activation result view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ActivationResultView : UserControl
    {
        public ActivationResultView()
        {
            InitializeComponent();
        }
    }
}
