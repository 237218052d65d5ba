// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: the dialog service. ShowDialog resolves the view
// registered under the dialog name, takes its DataContext (auto-wired when empty) as the
// IDialogAware view model, puts it in the registered IDialogWindow (DialogWindow by default), shows
// it modally and hands the result to the callback when the window closes. Tests that need an answer
// register their own IDialogService in the container.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        No = 7,
        Yes = 6
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }
        ButtonResult Result { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public interface IDialogWindow
    {
        object Content { get; set; }
        Window Owner { get; set; }
        object DataContext { get; set; }
        IDialogResult Result { get; set; }
        event EventHandler Closed;
        event CancelEventHandler Closing;
        void Close();
        void Show();
        bool? ShowDialog();
    }

    public class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SetBinding(TitleProperty, new Binding(nameof(IDialogAware.Title)));
        }

        public IDialogResult Result { get; set; }
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;
        public DialogService(IContainerProvider container) => _container = container;

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = _container.Resolve(typeof(object), name);
            ViewModelLocationProvider.AutoWireIfEmpty(view);
            var viewModel = (view as FrameworkElement)?.DataContext as IDialogAware
                ?? throw new InvalidOperationException($"The DataContext of dialog '{name}' must implement IDialogAware.");
            var window = _container is IContainerRegistry registry && registry.IsRegistered<IDialogWindow>()
                ? _container.Resolve<IDialogWindow>()
                : new DialogWindow();
            window.Content = view;
            window.DataContext = viewModel;
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && new WindowInteropHelper(owner).Handle != IntPtr.Zero) window.Owner = owner;

            void OnRequestClose(IDialogResult result)
            {
                window.Result = result;
                window.Close();
            }

            void OnClosing(object sender, CancelEventArgs e) => e.Cancel = !viewModel.CanCloseDialog();

            void OnClosed(object sender, EventArgs e)
            {
                window.Closing -= OnClosing;
                window.Closed -= OnClosed;
                viewModel.RequestClose -= OnRequestClose;
                viewModel.OnDialogClosed();
                callback?.Invoke(window.Result ?? new CloseResult(ButtonResult.None, new DialogParameters()));
                window.DataContext = null;
                window.Content = null;
            }

            viewModel.RequestClose += OnRequestClose;
            window.Closing += OnClosing;
            window.Closed += OnClosed;
            viewModel.OnDialogOpened(parameters ?? new DialogParameters());
            window.ShowDialog();
        }

        // The result given when the window is closed without the view model asking for it.
        private sealed class CloseResult : IDialogResult
        {
            public CloseResult(ButtonResult result, IDialogParameters parameters)
            {
                Result = result;
                Parameters = parameters;
            }

            public IDialogParameters Parameters { get; }
            public ButtonResult Result { get; }
        }
    }
}
