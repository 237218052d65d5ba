/*
 * Moves the UI to a navigation state, with optional Prism parameters that default to null.
 */
using PelvaZo.Core.Enums;

using Prism.Regions;

namespace PelvaZo.Navigation;

public interface INavigationService
{
    void TransitionToState(NavigationState newState, NavigationParameters navigationParameters = null);
}
