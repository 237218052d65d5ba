using PelvaZo.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Says the protection service is not responding. Shown as a standalone dialog when the main
    /// window is not up ("isStandalone") and as a secondary modal otherwise; Close ends either.
    /// </summary>
    public class ServiceNotRespondingDialogViewModel : DialogViewModelBase
    {
        private DelegateCommand _closeCommand;

        public ServiceNotRespondingDialogViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            Title = "Draberia";
        }

        public bool IsStandalone { get; private set; }

        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(OnClose);

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);
            IsStandalone = parameters.GetValue<bool>("isStandalone");
            RaisePropertyChanged(nameof(IsStandalone));
        }

        private void OnClose()
        {
            if (IsStandalone)
            {
                Close(ButtonResult.OK);
            }
            else
            {
                EventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
            }
        }
    }
}
