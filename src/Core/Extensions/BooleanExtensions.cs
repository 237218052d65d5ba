namespace PelvaZo.Core.Extensions
{
    public static class BooleanExtensions
    {
        /// <summary>
        /// "true" or "false", the form analytics properties use.
        /// </summary>
        public static string ToLowercaseString(this bool value) => value ? "true" : "false";
    }
}
