/*
 * Backs a page that lists past detections, one row per threat in each stored history report, and
 * lets the user view, save or delete reports. Navigating to the page subscribes to the history
 * service's added, updated and removed events and then loads every report summary. Navigating away
 * unsubscribes the same three handlers, so the two navigation calls must stay paired. Every change
 * to the bound collection is sent through the synchronization context captured at construction, so
 * service events raised on other threads reach the list on that context. Deletions go through a
 * confirmation dialog and the service; the list shrinks when the service raises its removed event,
 * except for delete-all, which clears it at once.
 */
using PelvaZo;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using PelvaZo.ViewModels;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels;

public class DetectionHistoryViewModel : BindableBase, IAsyncNavigationAware
{
	private readonly IEventAggregator _eventAggregator;

	private readonly IDialogService _dialogService;

	private readonly IHistoryService _historyService;

	private readonly IFileDialogService _fileDialogService;

	private readonly IAmplitudeService _amplitudeService;

	private readonly IDetectionReportSaver _detectionReportSaver;

	private DelegateCommand<object>? _deleteItemCommand;

	private DelegateCommand<object>? _saveCommand;

	private DelegateCommand<object>? _viewReportCommand;

	private DelegateCommand? _deleteAllCommand;

	/// <summary>
	/// Sent as the rootTelemetry navigation parameter whenever a report is opened from this page.
	/// </summary>
	private readonly string _rootTelemetry = "DetectionHistoryPage";

	/// <summary>
	/// Captured at construction, so the view model must be created on the thread whose context
	/// should own HistoryItems; every later list change is sent back to it.
	/// </summary>
	private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;

	/// <summary>
	/// Holds one row per threat, not per report, so one report file can appear several times; rows
	/// are matched by file path, threat id and location.
	/// </summary>
	private ObservableCollection<HistoryItemDataModel> _historyItems = new ObservableCollection<HistoryItemDataModel>();

	/// <summary>
	/// Each command is created on first read and then reused, so bindings always see the same
	/// instance.
	/// </summary>
	public DelegateCommand<object> DeleteItemCommand => _deleteItemCommand ?? (_deleteItemCommand = new DelegateCommand<object>(OnDeleteItemCommand));

	public DelegateCommand<object> SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand<object>(OnSaveCommand));

	public DelegateCommand<object> ViewReportCommand => _viewReportCommand ?? (_viewReportCommand = new DelegateCommand<object>(OnViewReport));

	public DelegateCommand DeleteAllCommand => _deleteAllCommand ?? (_deleteAllCommand = new DelegateCommand(OnDeleteAllCommand));

	public ObservableCollection<HistoryItemDataModel> HistoryItems
	{
		get
		{
			return _historyItems;
		}
		set
		{
			SetProperty(ref _historyItems, value, "HistoryItems");
		}
	}

	public DetectionHistoryViewModel(IEventAggregator eventAggregator, IHistoryService historyService, IDialogService dialogService, IFileDialogService fileDialogService, IAmplitudeService amplitudeService, IDetectionReportSaver detectionReportSaver)
	{
		_eventAggregator = eventAggregator;
		_historyService = historyService;
		_dialogService = dialogService;
		_fileDialogService = fileDialogService;
		_amplitudeService = amplitudeService;
		_detectionReportSaver = detectionReportSaver;
	}

	/// <summary>
	/// Subscribes before loading so reports added during the load are still handled; a report that
	/// arrives both ways is merged by AddOrUpdateHistoryItems rather than listed twice.
	/// </summary>
	public async Task OnNavigatedToAsync(NavigationContext navigationContext)
	{
		_amplitudeService.AddEvent("Show DetectionHistory");
		_historyService.ReportAdded += AddOrUpdateReport;
		_historyService.ReportUpdated += AddOrUpdateReport;
		_historyService.ReportRemoved += OnReportRemoved;
		await LoadHistoryItems();
	}

	public bool IsNavigationTarget(NavigationContext navigationContext)
	{
		return true;
	}

	/// <summary>
	/// Removes exactly the handlers added in OnNavigatedToAsync so the service stops updating this
	/// list while the page is not shown.
	/// </summary>
	public Task OnNavigatedFromAsync(NavigationContext navigationContext)
	{
		_amplitudeService.AddEvent("Close DetectionHistory");
		_historyService.ReportAdded -= AddOrUpdateReport;
		_historyService.ReportUpdated -= AddOrUpdateReport;
		_historyService.ReportRemoved -= OnReportRemoved;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Clears the list first, so returning to the page rebuilds it instead of appending. Each
	/// summary goes through AddOrUpdateReport and so to the UI context; the enumerator is disposed
	/// even if reading throws.
	/// </summary>
	private async Task LoadHistoryItems()
	{
		_historyItems.Clear();
		IAsyncEnumerator<HistoryReport<ReportSummary>> enumerator = _historyService.GetReportSummariesAsync().GetAsyncEnumerator();
		try
		{
			while (await enumerator.MoveNextAsync())
			{
				HistoryReport<ReportSummary> report = enumerator.Current;
				AddOrUpdateReport(report);
			}
		}
		finally
		{
			if (enumerator != null)
			{
				await enumerator.DisposeAsync();
			}
		}
	}

	private void OnDeleteAllCommand()
	{
		DialogParameters parameters = new DialogParameters
		{
			{
				"header",
				TranslationService.GetValue("DeleteAllReportsDialogTitle")
			},
			{
				"body",
				TranslationService.GetValue("DeleteAllReportsDialogBody")
			},
			{
				"title",
				TranslationService.GetValue("DeleteAllReportsDialogTitle")
			},
			{
				"buttonTextPrimary",
				TranslationService.GetValue("Delete")
			},
			{
				"buttonTextSecondary",
				TranslationService.GetValue("Cancel")
			},
			{
				"buttonResultPrimary",
				ButtonResult.Yes
			},
			{
				"buttonResultSecondary",
				ButtonResult.No
			},
			{ "height", 216 },
			{ "width", 456 },
			{ "automationID", "dialogDeleteAllReports" }
		};
		_dialogService.ShowDialog("SimpleDialog", parameters, delegate(IDialogResult r)
		{
			if (r.Result == ButtonResult.Yes)
			{
				// Several rows share one report file, so paths are de-duplicated before deleting;
				// for example a scan with three threats plus one website block gives four rows but
				// two paths. The paths are gathered before the clear, since the list is empty
				// afterwards.
				List<string> reportPaths = HistoryItems.DistinctBy(item => item.ParentReport.FilePath).Select(item => item.ParentReport.FilePath).ToList();
				// Clears the list at once instead of waiting for a removed event per report.
				_uiContext.Send(delegate
				{
					HistoryItems.Clear();
				}, null);
				foreach (string reportPath in reportPaths)
				{
					_historyService.DeleteReport(reportPath);
				}
			}
		});
	}

	/// <summary>
	/// Opens the report behind a row in a secondary modal: scan reports use the scan layout and
	/// every other type the RTP layout. A null parameter does nothing.
	/// </summary>
	private void OnViewReport(object parameter)
	{
		HistoryItemDataModel historyItem = (HistoryItemDataModel)parameter;
		if (historyItem == null)
		{
			return;
		}
		NavigationParameters navigationParams = new NavigationParameters
		{
			{
				"filePath",
				historyItem.ParentReport.FilePath
			},
			{ "rootTelemetry", _rootTelemetry }
		};
		if (historyItem.ParentReport.Type == _CCHistoryLogType.Scan)
		{
			_eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.ScanReport, navigationParams);
		}
		else
		{
			_eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.RTPReport, navigationParams);
		}
	}

	private void OnSaveCommand(object parameter)
	{
		HistoryItemDataModel historyItem = (HistoryItemDataModel)parameter;
		if (historyItem != null)
		{
			// The save dialog gets the report type and the row's date; only after OK are the full
			// details loaded by file path, and the file is written in a continuation that may run
			// off the UI thread.
			FileDialogResult saveDialogResult = _detectionReportSaver.ShowSaveDialog(historyItem.ParentReport.Type, historyItem.Date);
			if (saveDialogResult.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				_historyService.GetReportDetailsAsync(historyItem.ParentReport.FilePath).ContinueWith(delegate(Task<HistoryReport<ReportDetails>> task)
				{
					SaveReportToFile(saveDialogResult.FileName, task.Result);
				});
			}
		}
	}

	private void SaveReportToFile(string filePath, HistoryReport<ReportDetails> reportEntry)
	{
		// Returns without writing when no details were returned.
		if (reportEntry != null)
		{
			_fileDialogService.SaveFileAsync(filePath, ReportUtils.GenerateReport(reportEntry));
		}
	}

	private void OnDeleteItemCommand(object parameter)
	{
		HistoryItemDataModel item = (HistoryItemDataModel)parameter;
		if (item == null)
		{
			return;
		}
		string title = TranslationService.GetValue("DeleteReportDialogTitle");
		string body = TranslationService.GetValue("DeleteReportDialogBody");
		// A scan row stands for the whole report file, so deleting it also drops the file's other
		// threats and the dialog says how many. Example: a scan with 4 threats puts 3 in the
		// message.
		if (item.ParentReport.Type == _CCHistoryLogType.Scan && item.ParentReport.ReportContent.Threats.Length > 1)
		{
			title = TranslationService.GetValue("DeleteScanReportDialogTitle");
			body = string.Format(TranslationService.GetValue("DeleteScanReportDialogBody"), item.ParentReport.ReportContent.Threats.Length - 1);
		}
		DialogParameters parameters = new DialogParameters
		{
			{ "header", title },
			{ "title", title },
			{ "body", body },
			{
				"buttonTextPrimary",
				TranslationService.GetValue("Delete")
			},
			{
				"buttonTextSecondary",
				TranslationService.GetValue("Cancel")
			},
			{
				"buttonResultPrimary",
				ButtonResult.Yes
			},
			{
				"buttonResultSecondary",
				ButtonResult.No
			},
			{ "height", 216 },
			{ "width", 456 },
			{ "automationID", "dialogDeleteOneReport" }
		};
		_dialogService.ShowDialog("SimpleDialog", parameters, delegate(IDialogResult r)
		{
			if (r.Result == ButtonResult.Yes)
			{
				// Only the service is told here; the row leaves the list when ReportRemoved fires
				// for this path, which removes every row of that file.
				_historyService.DeleteReport(item.ParentReport.FilePath);
			}
		});
	}

	/// <summary>
	/// Serves both as the service event handler and as the loading step; Send blocks the caller
	/// until the UI context has applied the change.
	/// </summary>
	private void AddOrUpdateReport(HistoryReport<ReportSummary> report)
	{
		_uiContext.Send(delegate
		{
			AddOrUpdateHistoryItems(report);
		}, null);
	}

	private void OnReportRemoved(HistoryReport<ReportSummary> report)
	{
		_uiContext.Send(delegate
		{
			// Iterates over a copy because removing from the collection while enumerating it would
			// throw; every row with the matching path goes, since one report yields several rows.
			foreach (HistoryItemDataModel item in _historyItems.ToList())
			{
				if (item.ParentReport.FilePath == report.FilePath)
				{
					_historyItems.Remove(item);
				}
			}
		}, null);
	}

	private void AddOrUpdateHistoryItems(HistoryReport<ReportSummary> report)
	{
		// Builds one row per threat. Defaults are the threat's name and traced action with the RTP
		// label; the switch then sets the location and, for some types, the label or name. Types
		// not listed keep an empty location.
		if (report == null)
		{
			return;
		}
		foreach (Threat threat in report.ReportContent.Threats)
		{
			int id = threat.ThreatID;
			DateTime date = report.ReportContent.DetectionLocalDateTime;
			string name = threat.ThreatName;
			string action = threat.MainTrace.ActionTaken;
			if (report.Type == _CCHistoryLogType.Website)
			{
				// Website blocks use a fixed action key instead of the traced action: brute-force
				// blocks get blockedRDP, every other category blockedwebsite.
				action = ((threat.MainTrace.WebsiteData.BlockType != OBDERIOThreatCategory.MalTypeBruteForce) ? "blockedwebsite" : "blockedRDP");
			}
			string detectionType = TranslationService.GetValue("RTPDetection");
			string detectionLocation = "";
			switch (report.Type)
			{
			case _CCHistoryLogType.Scan:
				detectionType = TranslationService.GetValue("ScanDetection");
				detectionLocation = threat.MainTrace.ObjectPath;
				break;
			case _CCHistoryLogType.Malware:
				detectionLocation = threat.MainTrace.ObjectPath;
				break;
			case _CCHistoryLogType.Exploit:
				// Falls back to the blocked file name when the trace has no object path.
				detectionLocation = (string.IsNullOrEmpty(threat.MainTrace.ObjectPath) ? threat.MainTrace.ExploitData.BlockedFileName : threat.MainTrace.ObjectPath);
				break;
			case _CCHistoryLogType.Ransomware:
				detectionLocation = threat.MainTrace.ObjectPath;
				break;
			case _CCHistoryLogType.Website:
				// Falls back to the IP when no URL was recorded; the name becomes the translated
				// block category instead of the threat name.
				detectionLocation = (string.IsNullOrEmpty(threat.MainTrace.WebsiteData.Url) ? threat.MainTrace.WebsiteData.Ip : threat.MainTrace.WebsiteData.Url);
				name = GetOBDERIOThreatCategory(threat.MainTrace.WebsiteData.BlockType);
				break;
			case _CCHistoryLogType.Restore:
				detectionLocation = threat.MainTrace.ObjectPath;
				detectionType = TranslationService.GetValue("Restore");
				break;
			}
			HistoryItemDataModel newHistoryItem = new HistoryItemDataModel(report, id, detectionType, date, name, action, detectionLocation);
			// A row is the same item when file path, threat id and location all match; it is then
			// replaced in place, keeping its position.
			HistoryItemDataModel oldHistoryItem = _historyItems.FirstOrDefault((HistoryItemDataModel x) => x.ParentReport.FilePath == newHistoryItem.ParentReport.FilePath && x.Id == newHistoryItem.Id && x.Location == newHistoryItem.Location);
			if (oldHistoryItem != null)
			{
				int oldIndex = _historyItems.IndexOf(oldHistoryItem);
				_historyItems[oldIndex] = newHistoryItem;
			}
			else if (_historyItems.Count > 0 && newHistoryItem.Date > _historyItems.First().Date)
			{
				// Newest-first is kept only against the first row: with a list starting at 10:00,
				// a 10:05 row goes to index 0, while a 09:30 row is appended at the end whatever
				// the dates below it. An empty list takes its first row by Add.
				_historyItems.Insert(0, newHistoryItem);
			}
			else
			{
				_historyItems.Add(newHistoryItem);
			}
		}
	}

	/// <summary>
	/// Maps a website block category to its translated label; any category not listed yields an
	/// empty string.
	/// </summary>
	public static string GetOBDERIOThreatCategory(OBDERIOThreatCategory type)
	{
		return type switch
		{
			OBDERIOThreatCategory.MalTypeAdware => TranslationService.GetValue("adware"), 
			OBDERIOThreatCategory.MalTypeDNSBotnet => TranslationService.GetValue("compromised"), 
			OBDERIOThreatCategory.MalTypeDNSExploit => TranslationService.GetValue("exploit"), 
			OBDERIOThreatCategory.MalTypeFraud => TranslationService.GetValue("fraud"), 
			OBDERIOThreatCategory.MalTypeHijack => TranslationService.GetValue("hijack"), 
			OBDERIOThreatCategory.MalTypeMalvertise => TranslationService.GetValue("malvertising"), 
			OBDERIOThreatCategory.MalTypeMalware => TranslationService.GetValue("malware"), 
			OBDERIOThreatCategory.MalTypePUP => TranslationService.GetValue("PUP"), 
			OBDERIOThreatCategory.MalTypePharming => TranslationService.GetValue("pharma"), 
			OBDERIOThreatCategory.MalTypeBlacklisted => TranslationService.GetValue("phishing"), 
			OBDERIOThreatCategory.MalTypeRansomware => TranslationService.GetValue("ransomware"), 
			OBDERIOThreatCategory.MalTypeRiskware => TranslationService.GetValue("riskware"), 
			OBDERIOThreatCategory.MalTypeSpam => TranslationService.GetValue("spam"), 
			OBDERIOThreatCategory.MalTypeSpyware => TranslationService.GetValue("spyware"), 
			OBDERIOThreatCategory.MalTypeTrojan => TranslationService.GetValue("Trojan"), 
			OBDERIOThreatCategory.MalTypeWorm => TranslationService.GetValue("worm"), 
			OBDERIOThreatCategory.MalTypeBruteForce => TranslationService.GetValue("BruteForceAttack"), 
			_ => "", 
		};
	}
}
