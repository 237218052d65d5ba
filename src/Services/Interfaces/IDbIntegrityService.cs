namespace PelvaZo.Services.Interfaces
{
    public interface IDbIntegrityService
    {
        bool ApplyMigrations();
        bool RestoreDatabase();
        /// <summary>True when the exception came from a damaged database and was handled.</summary>
        bool HandleDbException(Exception exception);
        bool HandleSaveChangesException(Exception exception);
        void ChangePassword(string oldPhrase, string newPhrase);
    }
}
