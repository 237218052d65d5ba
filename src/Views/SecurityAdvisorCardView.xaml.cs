using System.Windows.Controls;
using PelvaZo.ViewModels;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorCardView : UserControl
    {
        public SecurityAdvisorCardView()
        {
            InitializeComponent();
            // The gauge moves from the score the user last saw to the current one when the card shows.
            Loaded += (_, _) => (DataContext as SecurityAdvisorCardViewModel)?.UpdateScoreCommand.Execute();
        }
    }
}
