/*
 * Fills a message dialog from the parameters its caller passes when it opens, and closes it
 * through one of two commands. OnDialogOpened reads the texts, size, automation id and the
 * optional button results. The two commands are created on first use and close with whichever
 * results are stored at that moment.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Message dialog with one or two buttons; each button closes with the result its caller gave
    /// (OK and Cancel when none is given).
    /// </summary>
    public class SimpleDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Defaults for a caller that passes no buttonResultPrimary or buttonResultSecondary;
        /// OnDialogOpened overwrites them when those parameters are given.
        /// </summary>
        private ButtonResult _resultPrimary = ButtonResult.OK;
        private ButtonResult _resultSecondary = ButtonResult.Cancel;
        private DelegateCommand _primaryCommand;
        private DelegateCommand _secondaryCommand;

        public SimpleDialogViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public string Header { get; private set; }
        public string Body { get; private set; }
        public string ButtonTextPrimary { get; private set; }
        public string ButtonTextSecondary { get; private set; }
        public bool ShowSecondaryButton { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public string AutomationId { get; private set; }

        /// <summary>
        /// The lambdas read the result fields when a button is clicked, not when the command is
        /// built, so results set in OnDialogOpened still apply to a command fetched earlier.
        /// </summary>
        public DelegateCommand PrimaryCommand => _primaryCommand ??= new DelegateCommand(() => Close(_resultPrimary));
        public DelegateCommand SecondaryCommand => _secondaryCommand ??= new DelegateCommand(() => Close(_resultSecondary));

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            Title = parameters.GetValue<string>("title");
            Header = parameters.GetValue<string>("header");
            Body = parameters.GetValue<string>("body");
            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary");
            ButtonTextSecondary = parameters.GetValue<string>("buttonTextSecondary");
            // Without an explicit flag the secondary button shows when it has a text.
            ShowSecondaryButton = parameters.TryGetValue("showSecondaryButton", out bool show) ? show : !string.IsNullOrEmpty(ButtonTextSecondary);
            Width = parameters.GetValue<double>("width");
            Height = parameters.GetValue<double>("height");
            AutomationId = parameters.GetValue<string>("automationID");
            if (parameters.TryGetValue("buttonResultPrimary", out ButtonResult primary))
            {
                _resultPrimary = primary;
            }
            if (parameters.TryGetValue("buttonResultSecondary", out ButtonResult secondary))
            {
                _resultSecondary = secondary;
            }
            // An empty property name tells bindings that every property changed, so this one call
            // refreshes all the private-set properties above, which raise no notification of their
            // own.
            RaisePropertyChanged(string.Empty);
        }
    }
}
