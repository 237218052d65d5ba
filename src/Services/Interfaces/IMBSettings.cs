namespace PelvaZo.Services.Interfaces
{
    /// <summary>The program's stored settings models, one per type.</summary>
    public interface IMBSettings
    {
        /// <summary>The stored model, or a new one with the model's defaults when none is stored yet.</summary>
        T GetModel<T>() where T : class, new();
        /// <summary>Applies update to the stored model (a new one when none is stored) and saves it.</summary>
        void AddOrUpdate<T>(Action<T> update) where T : class, new();
    }
}
