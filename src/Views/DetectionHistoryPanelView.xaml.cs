using System.Windows.Controls;
using PelvaZo.ViewModels;

namespace PelvaZo.Views
{
    public partial class DetectionHistoryPanelView : UserControl
    {
        public DetectionHistoryPanelView()
        {
            InitializeComponent();
            // The view model checks tamper protection for the tab shown when the panel opens and
            // for each tab the user changes to (CheckTamperProtectionCommand).
            Loaded += (_, _) => CheckTamperProtection();
            Tabs.SelectionChanged += (_, e) =>
            {
                if (IsLoaded && e.OriginalSource == Tabs) CheckTamperProtection();
            };
        }

        private void CheckTamperProtection()
            => (DataContext as DetectionHistoryPanelViewModel)?.CheckTamperProtectionCommand.Execute(Tabs.SelectedIndex);
    }
}
