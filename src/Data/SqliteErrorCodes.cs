namespace PelvaZo.Data
{
    /// <summary>
    /// SQLite primary result codes, as reported by SqliteException.SqliteErrorCode.
    /// </summary>
    public enum SqliteErrorCodes
    {
        SQLITE_ERROR = 1,
        SQLITE_CORRUPT = 11,
        SQLITE_NOTADB = 26
    }
}
