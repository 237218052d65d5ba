using PelvaZo.Extensions;
using Prism.Ioc;

namespace PelvaZo
{
    public partial class App
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterServices(_loggingLevelSwitch);
            containerRegistry.RegisterViews();
        }
    }
}
