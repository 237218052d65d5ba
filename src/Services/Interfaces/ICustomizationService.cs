using PelvaZo.Services.Enums;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>Partner and edition customizations (client flags) of the installed product.</summary>
    public interface ICustomizationService
    {
        IReadOnlyList<CustomizationType> GetCustomizations(CustomizableModule module);
    }
}
