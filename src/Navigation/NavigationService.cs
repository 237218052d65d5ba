/*
 * Drives Prism region navigation as a per-region state machine. LoadStateDescriptors registers,
 * for each of three content regions, a Closed descriptor plus one descriptor per page, each
 * listing the states it may move to. TransitionToState runs on the UI context captured at
 * construction and finds the target descriptor. It then takes the region's current descriptor from
 * _activeRegions, falling back to that region's Closed descriptor, and navigates only if the move
 * is listed. Moving to ClosedState instead empties every region that shows a page and drops its
 * _activeRegions entry, so the region starts again from Closed.
 */
using System.Threading;
using System.Windows.Controls;
using PelvaZo.Core.Enums;
using Microsoft.Extensions.Logging;
using Prism.Regions;

namespace PelvaZo.Navigation;
public class NavigationService : INavigationService
{
    private readonly IRegionManager _regionManager;

    private readonly ILogger _logger;

    /// <summary>
    /// Captured when the service is constructed, so the service must be created on the UI thread;
    /// every transition is marshalled through this context.
    /// </summary>
    private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

    /// <summary>
    /// One state of one region: the view to show in ParentRegion and the states reachable from it.
    /// ClosedState descriptors have an empty ViewName and are never navigated to.
    /// </summary>
    public class NavigationStateDescriptor
    {
        public NavigationState NavigationState { get; set; }

        public List<NavigationState> ValidStateTransitions { get; set; }

        public string ParentRegion { get; set; }

        public string ViewName { get; set; }
    }

    /// <summary>
    /// Holds all descriptors in load order, and lookups take the first match. Each page state must
    /// therefore appear once, while ClosedState appears once per region.
    /// </summary>
    private readonly List<NavigationStateDescriptor> _descriptors = new();
    /// <summary>
    /// Maps a region name to the descriptor last entered there; a missing key means the region is
    /// treated as Closed.
    /// </summary>
    private readonly Dictionary<string, NavigationStateDescriptor> _activeRegions = new();

    public NavigationService(IRegionManager regionManager, ILoggerFactory loggerFactory)
    {
        _regionManager = regionManager;
        _logger = loggerFactory.CreateLogger<NavigationService>();
        LoadStateDescriptors();
    }

    public void TransitionToState(NavigationState newState, NavigationParameters navigationParameters)
    {
        // Invoke - send to wait for current thread to finish
        _uiContext.Send(_ =>
        {
            // ClosedState is shared by every region, so a lookup by state alone would find only
            // the first region's descriptor. It is handled separately instead and closes all
            // regions at once.
            if (newState == NavigationState.ClosedState)
            {
                EnteringClosedState();
                return;
            }

            var newDescriptor = _descriptors.FirstOrDefault(x => x.NavigationState == newState);
            if (newDescriptor is null)
            {
                _logger.Warning($"NavigationStateDescriptor entry not found for :{newState}: state.");
                return;
            }

            // Resolved by the target's ParentRegion, so each region keeps its own current state.
            var currentDescriptor = GetCurrentStateDescriptor(newDescriptor);
            // Moves that are not listed are only logged. For example, from ScanSelect the state
            // ScanResults is not listed, so the region stays on ScanSelect. Re-entering the
            // current state is also rejected, because no descriptor lists its own state.
            if (currentDescriptor.ValidStateTransitions.Contains(newState))
            {
                OnExit(currentDescriptor);
                currentDescriptor = newDescriptor;
                OnEntry(currentDescriptor, navigationParameters);
                _logger.Info($"Navigated :{newDescriptor.ParentRegion}: to :{newState}: state.");
            }
            else
            {
                _logger.Info(
                $"Invalid navigation from :{currentDescriptor.NavigationState}: to :{newState}: for :{newDescriptor.ParentRegion}:.");
            }
        }, null);
    }

    /// <summary>
    /// Starts from the region's Closed descriptor and replaces it with the active entry if one
    /// exists; otherwise the Closed descriptor is recorded as active. This relies on every region
    /// having a ClosedState descriptor, since currentDescriptor would otherwise be null at the
    /// dictionary write.
    /// </summary>
    private NavigationStateDescriptor GetCurrentStateDescriptor(NavigationStateDescriptor newDescriptor)
    {
        NavigationStateDescriptor currentDescriptor = _descriptors
          .FirstOrDefault(x => x.NavigationState == NavigationState.ClosedState &&
                                x.ParentRegion == newDescriptor.ParentRegion);

        if (_activeRegions.TryGetValue(newDescriptor.ParentRegion, out var state))
        {
            currentDescriptor = state;
        }
        else
        {
            _activeRegions[currentDescriptor.ParentRegion] = currentDescriptor;
        }
        return currentDescriptor;
    }

    private void OnEntry(NavigationStateDescriptor descriptor, NavigationParameters navigationParameters)
    {
        PerformNavigation(descriptor, navigationParameters);
    }

    private void OnExit(NavigationStateDescriptor descriptor)
    {
    }

    /// <summary>
    /// Records the descriptor as active right after requesting navigation, so the next transition
    /// is checked against this state.
    /// </summary>
    private void PerformNavigation(NavigationStateDescriptor descriptor, NavigationParameters navigationParameters)
    {
        _regionManager.RequestNavigate(descriptor.ParentRegion, descriptor.ViewName, navigationParameters);
        _activeRegions[descriptor.ParentRegion] = descriptor;
    }

    /// <summary>
    /// Clears only regions whose active descriptor is not Closed. A region never visited, or only
    /// registered as Closed by GetCurrentStateDescriptor, is left untouched.
    /// </summary>
    private void EnteringClosedState()
    {
        var closedViews = _descriptors.Where(x => x.NavigationState == NavigationState.ClosedState);
        foreach (var closedView in closedViews)
        {
            if (_activeRegions.ContainsKey(closedView.ParentRegion) &&
                _activeRegions[closedView.ParentRegion].NavigationState != NavigationState.ClosedState)
            {
                ClearChildRegion(closedView.ParentRegion);
            }
        }
    }

    /// <summary>
    /// Every active view must be a UserControl, because the foreach casts each item and any other
    /// type throws InvalidCastException. View models implementing INavigationAware receive
    /// OnNavigatedFrom with a null context before their view is removed. Removing the
    /// _activeRegions entry makes the next transition start from Closed.
    /// </summary>
    private void ClearChildRegion(string regionName)
    {
        var region = _regionManager.Regions[regionName];

        // ActiveViews may have changed, create temp list
        var activeViews = region.ActiveViews.ToList();

        foreach (UserControl view in activeViews)
        {
            if (view.DataContext is INavigationAware navigationAware)
            {
                navigationAware.OnNavigatedFrom(null);
            }
            region.Remove(view);
        }
        _activeRegions.Remove(regionName);
        _logger.Info($"Removed active region :{regionName}:");
    }

    /// <summary>
    /// Each region's block adds its Closed descriptor first. Order matters only for the
    /// FirstOrDefault lookups.
    /// </summary>
    private void LoadStateDescriptors()
    {
        LoadScannerStateDescriptors();
        LoadDetectionHistoryStateDescriptors();
        LoadSecurityAdvisorStateDescriptors();
    }

    /// <summary>
    /// From Closed, any scanner page can be entered.
    /// </summary>
    private void LoadScannerStateDescriptors()
    {
        // The Closed state (NavigationState.ClosedState) is required for each region handled by the NavigationService
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ClosedState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ScanSelect,
            NavigationState.ScanProgress,
            NavigationState.ScanResults,
            NavigationState.ScanThreats,
            NavigationState.ScanScheduler,
            NavigationState.ScanReports
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = string.Empty
        });

        // ScanSelect cannot jump to ScanResults or ScanThreats directly; it reaches them through
        // ScanProgress.
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ScanSelect,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.ScanProgress,
            NavigationState.ScanScheduler,
            NavigationState.ScanReports
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = "ScanSelectView"
        });

        // ScanProgress has no direct route back to ScanSelect.
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ScanProgress,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.ScanResults,
            NavigationState.ScanThreats,
            NavigationState.ScanScheduler,
            NavigationState.ScanReports
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = "ScanProgressView"
        });

        // ScanResults cannot move straight to ScanThreats.
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ScanResults,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.ScanProgress,
            NavigationState.ScanSelect,
            NavigationState.ScanScheduler,
            NavigationState.ScanReports
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = "ScanResultsView"
        });

        // From ScanThreats, ScanSelect and ScanProgress are reachable only by first moving to
        // another listed state.
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ScanThreats,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.ScanResults,
            NavigationState.ScanScheduler,
            NavigationState.ScanReports
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = "ScanThreatsView"
        });

        // Scheduler and Reports can reach every other scanner page.
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ScanScheduler,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.ScanSelect,
            NavigationState.ScanProgress,
            NavigationState.ScanResults,
            NavigationState.ScanThreats,
            NavigationState.ScanReports
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = "ScanSchedulerView"
        });

        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ScanReports,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.ScanSelect,
            NavigationState.ScanProgress,
            NavigationState.ScanResults,
            NavigationState.ScanThreats,
            NavigationState.ScanScheduler
        },
            ParentRegion = "ScannerContentRegion",
            ViewName = "ScanReportsView"
        });
    }

    /// <summary>
    /// In this region, every page can move to every other page and to Closed.
    /// </summary>
    private void LoadDetectionHistoryStateDescriptors()
    {
        // The Closed state (NavigationState.ClosedState) is required for each region handled by the NavigationService
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ClosedState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.DetectionHistoryQuarantineState,
            NavigationState.DetectionHistoryAllowListState,
            NavigationState.DetectionHistoryDetectionHistoryState,
            NavigationState.DetectionHistoryDetectionOverviewState
        },
            ParentRegion = "DetectionHistoryContentRegion",
            ViewName = string.Empty
        });

        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.DetectionHistoryQuarantineState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.DetectionHistoryAllowListState,
            NavigationState.DetectionHistoryDetectionHistoryState,
            NavigationState.DetectionHistoryDetectionOverviewState
        },
            ParentRegion = "DetectionHistoryContentRegion",
            ViewName = "QuarantinedItemsView"
        });

        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.DetectionHistoryAllowListState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.DetectionHistoryQuarantineState,
            NavigationState.DetectionHistoryDetectionHistoryState,
            NavigationState.DetectionHistoryDetectionOverviewState
        },
            ParentRegion = "DetectionHistoryContentRegion",
            ViewName = "AllowListView"
        });
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.DetectionHistoryDetectionHistoryState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.DetectionHistoryQuarantineState,
            NavigationState.DetectionHistoryAllowListState,
            NavigationState.DetectionHistoryDetectionOverviewState
        },
            ParentRegion = "DetectionHistoryContentRegion",
            ViewName = "DetectionHistoryPageView"
        });

        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.DetectionHistoryDetectionOverviewState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.DetectionHistoryQuarantineState,
            NavigationState.DetectionHistoryAllowListState,
            NavigationState.DetectionHistoryDetectionHistoryState
        },
            ParentRegion = "DetectionHistoryContentRegion",
            ViewName = "DetectionOverviewView"
        });
    }

    /// <summary>
    /// Two tabs that can switch between each other or close.
    /// </summary>
    private void LoadSecurityAdvisorStateDescriptors()
    {
        // The Closed state (NavigationState.ClosedState) is required for each region handled by the NavigationService
        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.ClosedState,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.SecurityAdvisorThisPc,
            NavigationState.SecurityAdvisorOtherDevices
        },
            ParentRegion = "SecurityAdvisorTabContentRegion",
            ViewName = string.Empty
        });

        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.SecurityAdvisorThisPc,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.SecurityAdvisorOtherDevices
        },
            ParentRegion = "SecurityAdvisorTabContentRegion",
            ViewName = "SecurityAdvisorThisPcView"
        });

        _descriptors.Add(new NavigationStateDescriptor
        {
            NavigationState = NavigationState.SecurityAdvisorOtherDevices,
            ValidStateTransitions = new List<NavigationState>
        {
            NavigationState.ClosedState,
            NavigationState.SecurityAdvisorThisPc
        },
            ParentRegion = "SecurityAdvisorTabContentRegion",
            ViewName = "SecurityAdvisorOtherDevicesView"
        });
    }
}
