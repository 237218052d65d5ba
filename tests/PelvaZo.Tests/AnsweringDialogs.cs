using Prism.Events;
using Prism.Services.Dialogs;

namespace PelvaZo.Tests
{
    /// <summary>Stands in for the dialog window only: records each dialog shown and answers it as the user would.</summary>
    public sealed class AnsweringDialogs : IDialogService
    {
        /// <summary>The button pressed; null: the dialog's own primary button (its "buttonResultPrimary" parameter).</summary>
        public ButtonResult? Answer { get; set; } = ButtonResult.Yes;

        /// <summary>Optional: answers a dialog itself when it returns non-null (Answer answers the rest).</summary>
        public Func<string, IDialogParameters, IDialogResult> Answering { get; set; }

        public List<(string Name, IDialogParameters Parameters)> Shown { get; } = new();

        public IEnumerable<string> Names => Shown.Select(d => d.Name);

        /// <summary>Each dialog's "automationID" parameter, or its name when it has none.</summary>
        public IEnumerable<string> Ids => Shown.Select(d => d.Parameters?.GetValue<string>("automationID") ?? d.Name);

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            Shown.Add((name, parameters));
            var result = Answering?.Invoke(name, parameters) ?? new Answered(Answer ?? parameters.GetValue<ButtonResult>("buttonResultPrimary"));
            callback?.Invoke(result);
        }

        public sealed record Answered(ButtonResult Result) : IDialogResult
        {
            public IDialogParameters Parameters => new DialogParameters();
        }
    }

    public static class TestEvents
    {
        /// <summary>Collects what is published on TEvent from now on.</summary>
        public static List<TPayload> Record<TEvent, TPayload>(TestContainer container) where TEvent : PubSubEvent<TPayload>, new()
        {
            var published = new List<TPayload>();
            container.Resolve<IEventAggregator>().GetEvent<TEvent>().Subscribe(published.Add);
            return published;
        }
    }
}
