namespace PelvaZo.Services.Exceptions
{
    /// <summary>
    /// Thrown when the protection engine service cannot be reached or stops answering.
    /// </summary>
    public class SolsalixServiceNotRespondingException : Exception
    {
        public SolsalixServiceNotRespondingException(string message = "The protection service is not responding.", Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
