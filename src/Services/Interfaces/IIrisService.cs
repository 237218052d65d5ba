namespace PelvaZo.Services.Interfaces
{
    /// <summary>In-app messages; App runs Execute on a worker thread about once a minute.</summary>
    public interface IIrisService
    {
        void Execute();
    }
}
