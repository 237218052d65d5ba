/*
 * Adds the typed or browsed path as an exclusion to both the real-time service and the scanner.
 * When editing, the row's existing real-time and scanner children are removed first, then the path
 * is added again as a new exclusion. The base class calls Save and then closes the modal.
 */
using System.IO;
using System.Windows.Forms;
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace PelvaZo.ViewModels;

/// <summary>
/// Excludes a file or folder from scans and real-time protection, as ScanThreatsViewModel does for
/// an ignored threat; editing replaces the scanner and real-time entries of the row.
/// </summary>
public class AllowList_AddFileOrFolderViewModel : AllowList_AddItemViewModelBase
{
    private readonly IScannerController _scannerController;
    private readonly IRTPService _rtpService;
    private readonly IFileDialogService _fileDialogService;
    private DelegateCommand<string> _browseCommand;

    public AllowList_AddFileOrFolderViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, IScannerController scannerController, IRTPService rtpService, IFileDialogService fileDialogService)
        : base(eventAggregator, regionManager)
    {
        _scannerController = scannerController;
        _rtpService = rtpService;
        _fileDialogService = fileDialogService;
    }

    public DelegateCommand<string> BrowseCommand => _browseCommand ??= new DelegateCommand<string>(ExecuteBrowseCommand);

    private void ExecuteBrowseCommand(string automationId)
    {
        // The dialog picks files only; a folder must be typed into Resource. If the dialog is
        // cancelled or returns an empty name, Resource stays as it was.
        var result = _fileDialogService.OpenFileDialog(TranslationService.GetValue("Open"), "All files (*.*)|*.*", string.Empty);
        if (result.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(result.FileName))
        {
            Resource = result.FileName;
        }
    }

    protected override void Save()
    {
        // ToList takes a copy of Children before the loop. In add mode the loop runs over an empty
        // list, so nothing is removed. Children of any other controller type are left in place.
        foreach (var exclusion in IsEditing ? EditingItem.Children.ToList() : new())
        {
            if (exclusion.ControllerType == ProtectionControllerType.RTP)
            {
                _rtpService.RemoveExclusion(exclusion.ID);
            }
            else if (exclusion.ControllerType == ProtectionControllerType.Scanner)
            {
                _scannerController.RemoveScanExclusion(exclusion.ID);
            }
        }
        // A path that is an existing directory becomes FOLDER; anything else becomes FILE,
        // including a path that does not exist.
        var type = Directory.Exists(Resource) ? _ScanExclusionType.FOLDER : _ScanExclusionType.FILE;
        _rtpService.AddExclusion(type, Resource);
        _scannerController.AddScanExclusion(type, Resource);
    }
}
