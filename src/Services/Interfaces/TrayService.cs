using System.Drawing;
using System.Windows.Forms;
using PelvaZo.Core;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Events;
using Prism.Events;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// The program's icon in the notification area: a click opens the main window, its menu opens
    /// the window or quits the program (through the events App handles). Without Windows Forms
    /// (tests) there is no icon.
    /// </summary>
    public class TrayService : ITrayService
    {
        private static readonly bool HasWindowsForms = Type.GetType("System.Windows.Forms.NotifyIcon, System.Windows.Forms", false) != null;
        private readonly IEventAggregator _eventAggregator;
        // A NotifyIcon, kept as IDisposable so that this class loads without Windows Forms.
        private readonly IDisposable _notifyIcon;

        public TrayService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _notifyIcon = HasWindowsForms ? CreateNotifyIcon() : null;
        }

        public void Dispose() => _notifyIcon?.Dispose();

        private IDisposable CreateNotifyIcon()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(TranslationService.GetValue("Open"), null, (_, _) => OpenMainWindow());
            // Exit code 0: the user quits.
            menu.Items.Add(TranslationService.GetValue("Quit"), null, (_, _) => _eventAggregator.GetEvent<ExitUIRequested>().Publish(default(ExitCodes)));
            var notifyIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath) ?? SystemIcons.Application,
                Text = CommonStrings.ProgramName,
                ContextMenuStrip = menu,
                Visible = true
            };
            notifyIcon.MouseClick += (_, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    OpenMainWindow();
                }
            };
            // Disposing the icon removes it from the notification area.
            notifyIcon.Disposed += (_, _) => menu.Dispose();
            return notifyIcon;
        }

        private void OpenMainWindow() => _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.UserAction);
    }
}
