/*
 * One protected application entry, with its id, names, the _AeAppFamilyId it belongs to and its
 * protection flag.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto
{
    public class ProtectedApplicationDataModel
    {
        public string Id { get; set; }
        public string ApplicationName { get; set; }
        public string FileName { get; set; }
        public _AeAppFamilyId ProgramType { get; set; }
        public bool Protected { get; set; }
    }
}
