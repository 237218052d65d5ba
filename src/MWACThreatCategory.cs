namespace PelvaZo
{
    /// <summary>Web protection block category as numbered by the engine (notifications carry it as an int).</summary>
    public enum MWACThreatCategory
    {
        BruteForce = 1,
        Cryptominer = 2
    }
}
