/*
 * Kinds of exclusion entry, with Unidentified as the zero default.
 */
namespace PelvaZo.Core.Enums
{
    public enum CommonExclusionType
    {
        Unidentified,
        FileFolder,
        Process,
        Application,
        Exploit,
        Ip,
        Domain,
        Cid,
        Md5
    }
}
