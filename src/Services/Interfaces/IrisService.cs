/*
 * Fetches the current in-app messages from the message server, keeps the valid ones as the entries
 * that answer target lookups, and hands each new tray message to the notifications manager. The
 * entries, the posted ids and the finished ids are shared under one lock, while the HTTP call and
 * the posting to the manager happen outside it. Finished ids outlive each refresh, so a message
 * that was shown or closed is not offered again even when the server keeps sending it.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using PelvaZo.Engine;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using PelvaZo.Services.Notifications;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// In-app messages. Execute asks the message server (EngineSettings.ServerUrl("iris"), a JSON
    /// array of {"message": ..., "template": ...}) for the current messages and posts each tray
    /// message (target 500000) once as a notification. A message stops being offered once it was
    /// shown at its target or its toast was closed; this is kept for the program's run. When the
    /// server does not answer, the last answer stays and nothing new is offered.
    /// </summary>
    public class IrisService : IIrisService, IIrisTargetService
    {
        public const int TrayTargetId = 500000;
        /// <summary>
        /// A timeout surfaces as TaskCanceledException, which Execute catches, so a call waits
        /// about ten seconds at most for the server before giving up.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly INotificationsManager _notificationsManager;
        private readonly ILogger<IrisService> _logger;
        private readonly object _lock = new object();
        private readonly HashSet<string> _finishedMessageIds = new HashSet<string>();
        private readonly HashSet<string> _postedMessageIds = new HashSet<string>();
        private List<IrisEntry> _entries = new List<IrisEntry>();

        public IrisService(INotificationsManager notificationsManager, ILogger<IrisService> logger)
        {
            _notificationsManager = notificationsManager;
            _logger = logger;
        }

        public void Execute()
        {
            List<IrisEntry> entries;
            try
            {
                string json = Http.GetStringAsync(EngineSettings.ServerUrl("iris")).GetAwaiter().GetResult();
                // A JSON body of null deserializes to null and is treated as an empty list. A
                // failed request or bad JSON returns before _entries is touched.
                entries = JsonSerializer.Deserialize<List<IrisEntry>>(json, JsonOptions) ?? new List<IrisEntry>();
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
            {
                _logger.LogDebug("No in-app messages: {Reason}", ex.Message);
                return;
            }

            List<Message> toasts;
            lock (_lock)
            {
                // Drops null entries and those without a message id or a template, so later
                // lookups can read e.Message.Id and e.Template without null checks.
                _entries = entries.Where(e => !string.IsNullOrEmpty(e?.Message?.Id) && e.Template != null).ToList();
                // The conditions run left to right, so Add records only the ids of tray messages
                // that are not finished. Add returns false for an id already posted, so a message
                // that stays on the server is not posted again by the next Execute.
                toasts = _entries.Select(e => e.Message)
                    .Where(m => m.TargetId == TrayTargetId && !_finishedMessageIds.Contains(m.Id) && _postedMessageIds.Add(m.Id))
                    .ToList();
            }

            foreach (var message in toasts)
            {
                _notificationsManager.Add(new IrisNotification(message));
            }
        }

        public bool TryGetActiveTarget(int targetId, out Template template, out Message message)
        {
            lock (_lock)
            {
                var entry = ActiveEntry(targetId);
                template = entry?.Template;
                message = entry?.Message;
                return entry != null;
            }
        }

        public bool TryGetTemplateFromMessage(Message message, out Template template)
        {
            lock (_lock)
            {
                // A null message has a null id, and no kept entry has one, so the result is false.
                template = _entries.FirstOrDefault(e => e.Message.Id == message?.Id)?.Template;
                return template != null;
            }
        }

        public void TargetWasShown(int targetId)
        {
            lock (_lock)
            {
                // Only the first unfinished entry for the target is marked. The next lookup for
                // that target moves on to the following entry in server order.
                if (ActiveEntry(targetId) is { } entry)
                {
                    _finishedMessageIds.Add(entry.Message.Id);
                }
            }
        }

        public void ToasterMessageClosed(string messageId)
        {
            lock (_lock)
            {
                _finishedMessageIds.Add(messageId);
            }
        }

        /// <summary>
        /// Callers hold _lock. Entries keep the server's order.
        /// </summary>
        private IrisEntry ActiveEntry(int targetId) =>
            _entries.FirstOrDefault(e => e.Message.TargetId == targetId && !_finishedMessageIds.Contains(e.Message.Id));

        private class IrisEntry
        {
            public Message Message { get; set; }
            public Template Template { get; set; }
        }
    }
}
