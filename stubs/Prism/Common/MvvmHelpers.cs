// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: runs an action on a view and on its view model (the
// view's DataContext, read by reflection so that no WPF type is needed) where they are of the type.
using System;
using Prism.Regions;

namespace Prism.Common
{
    public static class MvvmHelpers
    {
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T own) action(own);
            if (Region.DataContextOf(view) is T viewModel && !ReferenceEquals(viewModel, view)) action(viewModel);
        }
    }
}
