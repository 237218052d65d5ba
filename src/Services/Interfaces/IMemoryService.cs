namespace PelvaZo.Services.Interfaces
{
    /// <summary>Resolved once at start; it works for the program's lifetime without being called.</summary>
    public interface IMemoryService
    {
    }
}
