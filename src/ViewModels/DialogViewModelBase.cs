/*
 * Shared base for dialog view models. Opening a dialog subscribes it to CloseDialogsEvent and
 * closing it unsubscribes, so while the dialog is open that event closes it with
 * ButtonResult.None. Subclasses call Close with a result, which raises RequestClose for the dialog
 * host. Overrides of the open and close hooks should call the base so the subscription stays
 * paired.
 */
using PelvaZo.Events.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Base of the dialog view models: closes with a ButtonResult, or with None on CloseDialogsEvent.
    /// </summary>
    public abstract class DialogViewModelBase : BindableBase, IDialogAware
    {
        private string _title;

        protected DialogViewModelBase(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public event Action<IDialogResult> RequestClose;

        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value);
        }

        protected IEventAggregator EventAggregator { get; }

        public bool CanCloseDialog() => true;

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            EventAggregator.GetEvent<CloseDialogsEvent>().Subscribe(OnCloseDialogs);
        }

        public virtual void OnDialogClosed()
        {
            EventAggregator.GetEvent<CloseDialogsEvent>().Unsubscribe(OnCloseDialogs);
        }

        /// <summary>
        /// With no RequestClose handler attached, nothing happens and the dialog stays open.
        /// </summary>
        protected void Close(ButtonResult result) => RequestClose?.Invoke(new DialogResult(result));

        private void OnCloseDialogs() => Close(ButtonResult.None);

        private sealed class DialogResult : IDialogResult
        {
            public DialogResult(ButtonResult result)
            {
                Result = result;
            }

            /// <summary>
            /// Results carry an empty parameter set, so only Result tells callers how the dialog
            /// ended.
            /// </summary>
            public IDialogParameters Parameters { get; } = new DialogParameters();

            public ButtonResult Result { get; }
        }
    }
}
