/*
 * Collects analytics events, stores them through the repository and uploads them to the API on a
 * timer. Configure reads the interval, page size and maximum event age from the first telemetry
 * settings row. If data collection is allowed, it then starts one upload right away and an
 * auto-reset timer for later ones. Each upload pass deletes aged events, resends events held in
 * memory and retries deletions that failed, and only then pages through the stored events. Turning
 * data collection on rebuilds the timer, and turning it off clears the repository.
 */
using System.Collections.Concurrent;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Data.Repositories;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Metrics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Sentry;
using System.Linq.Expressions;

namespace PelvaZo.Data.Services
{
	/// <summary>
	/// Queues analytics events in the repository and uploads them in pages unless the VPN is
	/// connected. Events the repository could not store wait in memory, as do events that were sent
	/// but could not be deleted.
	/// </summary>
	public class AmplitudeService : IAmplitudeService
	{
		private readonly IAmplitudeApi _amplitudeApi;
		private readonly ILicenseService _licenseService;
		private readonly IMBAMService _solsalixService;
		private readonly IPoliciesService _policiesService;
		private readonly ITelemetryService _telemetryService;
		private readonly ITimerService _timerService;
		private readonly IOSFacilities _osFacilities;
		private readonly IVPNService _vpnService;
		private readonly ITrustedAdvisorScoreService _trustedAdvisorScoreService;
		private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
		/// <summary>
		/// Events the repository refused, keyed by ID so that adding the same event again replaces
		/// it; they leave only after an upload of them succeeds.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, AmplitudeEvent> _eventsToAdd = new();
		/// <summary>
		/// Events that were uploaded but could not be deleted; they must be deleted before new
		/// pages go out, or they would be sent again.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, AmplitudeEvent> _eventsToRemove = new();
		private readonly ILogger _logger;
		private readonly IMBSettings _mbSettings;
		private readonly IAmplitudeRepository _amplitudeRepository;
		private IDisposable? _batchTimer;
		/// <summary>
		/// The three settings fields stay zero until Configure runs.
		/// </summary>
		private int _batchTimerIntervalMinutes;
		private int _storedEventMaxAgeDays;
		private int _batchSize;

		public AmplitudeService(
			IAmplitudeApi amplitudeApi,
			ILicenseService licenseService,
			IMBAMService solsalixService,
			IPoliciesService policiesService,
			ITelemetryService telemetryService,
			ILoggerFactory loggerFactory,
			ITimerService timerService,
			IOSFacilities osFacilities,
			IVPNService vpnService,
			ITrustedAdvisorScoreService trustedAdvisorScoreService,
			IMBSettings mbSettings,
			IDbContextFactory<AppDbContext> dbContextFactory,
			IAmplitudeRepository amplitudeRepository)
		{
			_logger = loggerFactory.CreateLogger<AmplitudeService>();
			_amplitudeApi = amplitudeApi;
			_licenseService = licenseService;
			_solsalixService = solsalixService;
			_policiesService = policiesService;
			_telemetryService = telemetryService;
			_timerService = timerService;
			_osFacilities = osFacilities;
			_vpnService = vpnService;
			_trustedAdvisorScoreService = trustedAdvisorScoreService;
			_dbContextFactory = dbContextFactory;
			_mbSettings = mbSettings;
			_amplitudeRepository = amplitudeRepository;

			// The handler reads the interval field that Configure fills, so a toggle that comes
			// before Configure builds its timer from zero minutes.
			_telemetryService.AllowDataCollectionChanged += OnAllowDataCollectionChanged;
		}

		public void Configure()
		{
			// order of the statements matters here
			using var dbContext = _dbContextFactory.CreateDbContext();

			// First throws if the settings table is empty. The fields must be set before the send
			// and the timer below read them.
			var settings = dbContext.TelemetrySettings.First();
			_batchTimerIntervalMinutes = settings.BatchTimerIntervalMinutes;
			_storedEventMaxAgeDays = settings.StoredEventMaxAgeDays;
			_batchSize = settings.RequestMaxBatchCount;

			if (_telemetryService.AllowDataCollection)
			{
				// The first send is not awaited, so Configure returns before it finishes and any
				// exception it throws is not seen here.
				_ = Task.Run(async () =>
				{
					await SendEventBatchAsync();
				});

				_batchTimer = _timerService.CreateAutoResetTimer(TimeSpan.FromMinutes(_batchTimerIntervalMinutes), async () =>
				{
					await SendEventBatchAsync();
				});
			}
		}

		public void AddEvent(string eventType, AmplitudeEventProperties eventProperties)
		{
			// Nothing is built or stored while data collection is off.
			if (!_telemetryService.AllowDataCollection)
			{
				return;
			}
			var amplitudeEvent = new AmplitudeEvent
			{
				EventType = eventType,
				Platform = _solsalixService.ProductCode,
				AppVersion = _solsalixService.ProductVersion,
				DeviceId = _licenseService.MachineId,
				OSVersion = _osFacilities.GetWindowsVersionString(),
				Language = _policiesService.DisplayLanguage,
				EventProperties = eventProperties,
				UserProperties = new AmplitudeUserProperties
				{
					DeviceName = _licenseService.ComputerName,
					InstallationToken = _licenseService.InstallationToken,
					AffiliateId = string.IsNullOrEmpty(_solsalixService.AffiliateId) ? "none" : _solsalixService.AffiliateId,
					LicenseStatePremium = _licenseService.PremiumModule?.Properties?.LicenseState?.ToSnakeCase() ?? "unknown",
					LicenseStatePrivacy = _licenseService.PrivacyModule?.Properties?.LicenseState?.ToSnakeCase() ?? "unknown",
					AntiVirus = "[" + string.Join(", ", _osFacilities.GetInstalledAntiVirusPrograms()) + "]",
					SettingsNotificationAdvisorEnabled = _mbSettings.GetModel<SecurityAdvisorSettings>().SecurityAdvisorNotification,
					SettingsNotificationPromotionalMessagesEnabled = _mbSettings.GetModel<NotificationsSettings>().MarketingNotifications,
					AdvisorScore = _trustedAdvisorScoreService.Score.ToString(),
					AdvisorStatus = _trustedAdvisorScoreService.State.ToString(),
				},
			};

			if (!_amplitudeRepository.Add(amplitudeEvent))
			{
				// Fallback when the repository cannot store the event; the next send pass uploads
				// it from memory.
				_eventsToAdd.AddOrUpdate(amplitudeEvent.ID, amplitudeEvent, (_, _) => amplitudeEvent);
			}
		}

		private async Task SendEventBatchAsync()
		{
			if (!CanSendEvents)
			{
				return;
			}

			// Stale removal and the resend of cached events run before the check on pending
			// deletions. They therefore still happen on passes that stop early.
			RemoveStaleEvents();
			await SendCachedEventsAsync();

			// If earlier sent events still cannot be deleted, stored pages are not uploaded, so
			// duplicates are not sent.
			if (!RemoveSentEvents())
			{
				// unable to send events so don't send any more
				return;
			}

			// With a maximum age of 30 days, only events from the last 30 days are picked. Older
			// ones were deleted just above.
			var threshold = DateTime.UtcNow.AddDays(-_storedEventMaxAgeDays);
			// Pages the repository failed to read, and empty pages, are skipped.
			var results = _amplitudeRepository.GetAllPaged(_batchSize, e => e.Timestamp >= threshold).Where(p => p.Success && p.Result.Any());
			foreach (var eventsList in results.Select(p => p.Result))
			{
				if (await _amplitudeApi.SendEventBatchAsync(eventsList))
				{
					var ids = eventsList.Select(x => x.ID).ToList();
					// Only this page's IDs are deleted. If that fails, the page goes into the
					// removal cache for the next pass.
					if (!_amplitudeRepository.RemoveAll(x => ids.Contains(x.ID)))
					{
						// SendEventBatchAsync reported success, but this batch of events wasn't
						// successfully removed from the db, so add events to removal cache
						foreach (var amplitudeEvent in eventsList)
						{
							_eventsToRemove.AddOrUpdate(amplitudeEvent.ID, amplitudeEvent, (_, _) => amplitudeEvent);
						}
					}
				}
			}
		}

		/// <summary>
		/// Events are not sent while the VPN is in the connected state; they stay queued until it
		/// is not.
		/// </summary>
		private bool CanSendEvents => _vpnService.ConnectionState != Draberia.Protection.Interop._VPNConnectionState.VPNState_Connected;

		private void RemoveStaleEvents()
		{
			var threshold = DateTime.UtcNow.AddDays(-_storedEventMaxAgeDays);
			// Failed pages are skipped and their events stay stored until a later pass.
			var results = _amplitudeRepository.GetAllPaged(_batchSize, e => e.Timestamp < threshold).Where(p => p.Success);
			foreach (var amplitudeEvents in results)
			{
				var idsToRemove = amplitudeEvents.Result.Select(x => x.ID).ToList();
				RemoveEvents(idsToRemove);
			}
		}

		private bool RemoveSentEvents()
		{
			if (_eventsToRemove.IsEmpty)
			{
				return true;
			}

			var itemsToRemove = _eventsToRemove.Keys.ToList();
			return RemoveEvents(itemsToRemove);
		}

		/// <summary>
		/// Used for both stale events and pending deletions. An ID leaves the removal cache only
		/// when its own chunk was deleted.
		/// </summary>
		private bool RemoveEvents(IReadOnlyCollection<Guid> itemsToRemove)
		{
			if (itemsToRemove.Count == 0)
			{
				return true;
			}

			// With a page size of 500, deletions run in chunks of 50. A page size under 10 gives
			// 0, which Chunk rejects, so the page size must be at least 10.
			var chunkSize = _batchSize / 10;
			var removeResults = new List<bool>();

			foreach (var range in itemsToRemove.Chunk(chunkSize))
			{
				var isRemoved = _amplitudeRepository.RemoveAll(x => range.Contains(x.ID));
				removeResults.Add(isRemoved);

				if (isRemoved && !_eventsToRemove.IsEmpty)
				{
					foreach (var itemID in range)
					{
						_eventsToRemove.TryRemove(itemID, out _);
					}
				}
			}

			// True only when every chunk was deleted. One failure makes the caller skip this
			// pass's uploads.
			return removeResults.All(x => x);
		}

		private async Task SendCachedEventsAsync()
		{
			if (_eventsToAdd.IsEmpty)
			{
				return;
			}

			var cachedItems = _eventsToAdd.Values.ToList();
			// The whole cache goes out in one request, whatever the page size. On failure it is
			// kept for the next pass.
			if (await _amplitudeApi.SendEventBatchAsync(cachedItems))
			{
				cachedItems.ForEach(item => _eventsToAdd.TryRemove(item.ID, out _));
			}
		}

		private void OnAllowDataCollectionChanged(bool telemetryEnabled)
		{
			// The old timer is disposed first, so two timers never send at the same time.
			_batchTimer?.Dispose();

			if (telemetryEnabled)
			{
				_batchTimer = _timerService.CreateAutoResetTimer(TimeSpan.FromMinutes(_batchTimerIntervalMinutes), async () =>
				{
					await SendEventBatchAsync();
				});
			}
			else
			{
				// When collection is turned off, RemoveAll is called with no filter. The in-memory
				// caches are left as they are.
				_amplitudeRepository.RemoveAll(null);
			}
		}
	}
}
