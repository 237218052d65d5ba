/*
 * Code-behind of the code generation view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class GenerateMBCodeView : UserControl
    {
        public GenerateMBCodeView()
        {
            InitializeComponent();
        }
    }
}
