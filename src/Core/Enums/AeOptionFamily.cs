namespace PelvaZo.Core.Enums
{
    /// <summary>Application families of an exploit-protection option, one bit per family.</summary>
    [Flags]
    public enum AeOptionFamily
    {
        Browsers = 1,
        Chromium = 2,
        PDFReaders = 4,
        MSOffice = 8,
        MediaPlayers = 16,
        Other = 32
    }
}
