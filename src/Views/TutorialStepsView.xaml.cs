/*
 * A user control whose code only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class TutorialStepsView : UserControl
    {
        public TutorialStepsView()
        {
            InitializeComponent();
        }
    }
}
