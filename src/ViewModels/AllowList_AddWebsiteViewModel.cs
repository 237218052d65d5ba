/*
 * Saves the entry as a web protection exclusion through IMWACService, typed as an IP address or a
 * URL, and updates EditingItem by its ID in edit mode.
 */
using System.Net;
using Draberia.Protection.Interop;
using PelvaZo.Services.Interfaces;
using Prism.Events;
using Prism.Regions;

namespace PelvaZo.ViewModels;

/// <summary>Excludes a website (an IP address or a domain) from web protection, or edits one.</summary>
public class AllowList_AddWebsiteViewModel : AllowList_AddItemViewModelBase
{
    private readonly IMWACService _mwacService;

    public AllowList_AddWebsiteViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, IMWACService mwacService)
        : base(eventAggregator, regionManager)
    {
        _mwacService = mwacService;
    }

    protected override void Save()
    {
        var type = IPAddress.TryParse(Resource.Trim(), out _) ? _MwacExclusionType.MwacExclusionType_Ip : _MwacExclusionType.MwacExclusionType_Url;
        if (IsEditing)
        {
            _mwacService.UpdateExclusion(EditingItem.ID, type, Resource.Trim());
        }
        else
        {
            _mwacService.AddExclusion(type, Resource.Trim());
        }
    }
}
