/*
 * Holds a single Configure call that applies the program's default settings.
 */
namespace PelvaZo.Services.Interfaces
{
    public interface IDefaultSettingsConfigurationService
    {
        void Configure();
    }
}
