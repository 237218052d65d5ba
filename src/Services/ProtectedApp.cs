using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// An application under exploit protection; Shielded tells whether protection is on for it.
    /// </summary>
    public class ProtectedApp
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public _AeAppFamilyId Family { get; set; }
        public bool Shielded { get; set; }
    }
}
