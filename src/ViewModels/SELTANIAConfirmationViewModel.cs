/*
 * Fetches a support tool from the environment's SupportToolUrl into the user's Downloads folder
 * and runs it after the user confirms. Cancel only closes the modal. Yes launches a file already
 * at the destination if a trusted publisher signed it; otherwise it downloads over HTTP,
 * overwriting that path, checks the signature and launches the file hidden. IsDownloading covers
 * the download and the signature check, and the error path uses it to decide whether to delete the
 * file. Any failure is logged and shown in an error dialog, and the modal closes afterwards either
 * way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
  public class SELTANIAConfirmationViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly IDialogService _dialogService;
    private readonly IOSFacilities _osFacilities;
    private readonly IEnvironmentService _environmentService;
    private readonly ILogger _logger;
    private DelegateCommand<string> _cancelCommand;
    private DelegateCommand<string> _yesCommand;
    /// <summary>
    /// Bindable progress flag: true from the start of the download until the signature check
    /// passes, and reset in the error path.
    /// </summary>
    private bool _isDownloading;
    /// <summary>
    /// File name written into the Downloads folder; a file already there under this name is either
    /// reused or overwritten.
    /// </summary>
    private const string SELTANIA_FILENAME = "MB-SupportTool.exe";

    public SELTANIAConfirmationViewModel(
      IEventAggregator eventAggregator,
      IDialogService dialogService,
      IOSFacilities osFacilities,
      IEnvironmentService environmentService,
      ILoggerFactory loggerFactory)
    {
      _eventAggregator = eventAggregator;
      _dialogService = dialogService;
      _osFacilities = osFacilities;
      _environmentService = environmentService;
      _logger = loggerFactory.CreateLogger<SELTANIAConfirmationViewModel>();
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public DelegateCommand<string> CancelCommand =>
      _cancelCommand ??= new DelegateCommand<string>(ExecuteCancelCommand);

    public DelegateCommand<string> YesCommand =>
      _yesCommand ??= new DelegateCommand<string>(ExecuteYesCommand);

    public bool IsDownloading
    {
      get => _isDownloading;
      set => SetProperty(ref _isDownloading, value);
    }

    public bool KeepAlive => false;

    private void ExecuteCancelCommand(string automationId)
    {
      _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    /// <summary>
    /// Being async void, it returns to the UI at the first await, so the window stays responsive
    /// during the download; any exception is handled in the catch below.
    /// </summary>
    private async void ExecuteYesCommand(string automationId)
    {
      var downloadsFolderLocation = _osFacilities.GetDownloadsFolderLocation();
      // Path.Join just places a separator between the folder and the file name.
      var destinationPath = Path.Join(downloadsFolderLocation, SELTANIA_FILENAME);

      //If a file signed by a trusted publisher already exists in output directory, just launch it;
      //any other file of that name is replaced by a new download
      if (File.Exists(destinationPath) && _osFacilities.IsSignedByTrustedPublisher(destinationPath))
      {
        _osFacilities.LaunchProcess(destinationPath, "", ProcessWindowStyle.Hidden);
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();

        return;
      }

      // Set before the try, so a failure anywhere in the download finds it true in the catch.
      IsDownloading = true;
      try
      {
        // FileMode.Create truncates any existing file at the destination, including an unsigned
        // one found above.
        using (HttpClient client = new())
        using (var fileContents = await client.GetStreamAsync(_environmentService.SupportToolUrl))
        using (FileStream output = new(destinationPath, FileMode.Create))
        {
          // The using blocks close the file before the signature check below reads it.
          await fileContents.CopyToAsync(output);
        }

        // Only a download signed by a trusted publisher is launched; any other is removed below.
        if (!_osFacilities.IsSignedByTrustedPublisher(destinationPath))
        {
          throw new InvalidDataException("The downloaded support tool is not signed by a trusted publisher.");
        }

        // Cleared before launching, so a failed launch leaves the verified file in place, since
        // the catch deletes only while IsDownloading is true.
        IsDownloading = false;
        _osFacilities.LaunchProcess(destinationPath, "", ProcessWindowStyle.Hidden);
      }
      catch (Exception e)
      {
        _logger.Error(e, "Error downloading Support Tool. Showing error dialog.");
        // A download cut off partway, or not signed, is removed while IsDownloading is still set, so it is never launched as the tool.
        if (IsDownloading && File.Exists(destinationPath))
        {
          File.Delete(destinationPath);
        }

        IsDownloading = false;
        ShowDownloadErrorDialog();
      }

      // Reached after both success and a handled failure, closing the confirmation modal.
      _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void ShowDownloadErrorDialog()
    {
      var dialogParameters = new DialogParameters
      {
        { "header", TranslationService.GetValue("DownloadSupportTool") },
        { "body", TranslationService.GetValue("DownloadSupportToolError") },
        { "title", "Download support tool error" },
        { "buttonTextPrimary", TranslationService.GetValue("Ok") },
        { "buttonResultPrimary", ButtonResult.OK },
        { "title", TranslationService.GetValue("DownloadSupportTool") },
        { "height", 240 },
        { "width", 460 },
        { "showSecondaryButton", false },
        { "automationID", "dialogDownloadSupportToolError" }
      };

      // The empty callback ignores the result; the dialog only reports the failure.
      _dialogService.ShowDialog("SimpleDialog", dialogParameters, result => { });
    }
  }
}
