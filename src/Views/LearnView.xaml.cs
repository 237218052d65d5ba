/*
 * Code-behind of the learn view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class LearnView : UserControl
    {
        public LearnView()
        {
            InitializeComponent();
        }
    }
}
