/*
 * Shows a three-way confirmation about leaving threats unquarantined, filled from the dialog
 * parameters, and logs its showing and closing as analytics events through IAmplitudeService.
 * OnDialogOpened stores the texts, the threat count and a telemetry root, then records the show
 * event. Each button command passes its own id to CloseWith, which records the close event and
 * then closes with that button's result.
 */
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Confirms leaving threats unquarantined: the primary button closes with Yes (skip once), the
    /// tertiary with Ignore (always ignore), the secondary with Cancel.
    /// </summary>
    public class SkipThreatsDialogViewModel : DialogViewModelBase
    {
        private readonly IAmplitudeService _amplitudeService;
        /// <summary>
        /// Telemetry root read in OnDialogOpened; it is the Content of both events and the prefix
        /// of the close event's Source.
        /// </summary>
        private string _rootTelemetry;
        private DelegateCommand<string> _primaryCommand;
        private DelegateCommand<string> _secondaryCommand;
        private DelegateCommand<string> _tertiaryCommand;

        public SkipThreatsDialogViewModel(IEventAggregator eventAggregator, IAmplitudeService amplitudeService) : base(eventAggregator)
        {
            _amplitudeService = amplitudeService;
        }

        public string Header { get; private set; }
        public string Body { get; private set; }
        public string ButtonTextPrimary { get; private set; }
        public string ButtonTextSecondary { get; private set; }
        public string ButtonTextTertiary { get; private set; }
        public int ThreatsCount { get; private set; }

        /// <summary>
        /// The command parameter is the clicked button's id and only feeds the telemetry Source:
        /// root "skip" and id "primary" give "skip.primary".
        /// </summary>
        public DelegateCommand<string> PrimaryCommand => _primaryCommand ??= new DelegateCommand<string>(id => CloseWith(ButtonResult.Yes, id));
        public DelegateCommand<string> SecondaryCommand => _secondaryCommand ??= new DelegateCommand<string>(id => CloseWith(ButtonResult.Cancel, id));
        public DelegateCommand<string> TertiaryCommand => _tertiaryCommand ??= new DelegateCommand<string>(id => CloseWith(ButtonResult.Ignore, id));

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            Title = parameters.GetValue<string>("title");
            Header = parameters.GetValue<string>("header");
            Body = parameters.GetValue<string>("body");
            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary");
            ButtonTextSecondary = parameters.GetValue<string>("buttonTextSecondary");
            ButtonTextTertiary = parameters.GetValue<string>("buttonTextTertiary");
            ThreatsCount = parameters.GetValue<int>("threatsCount");
            _rootTelemetry = parameters.GetValue<string>("rootTelemetry");
            // Refreshes every binding at once, since the properties set above raise no change
            // notifications themselves.
            RaisePropertyChanged(string.Empty);
            _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry });
        }

        private void CloseWith(ButtonResult result, string automationId)
        {
            _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = $"{_rootTelemetry}.{automationId}" });
            Close(result);
        }
    }
}
