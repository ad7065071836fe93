/*
 * Looks up a culture-specific resource string and formats it with the given values. A missing
 * resource formats an empty string, so the result is empty.
 */
using System.Globalization;
using System.Resources;

namespace Welmeno.CardManager.Extensions
{
    public static class ResourceManagerExtensions
    {
        public static string GetStringFormat(
            this ResourceManager resourceManager,
            string key,
            CultureInfo ci,
            params object[] values)
        {
            return string.Format(resourceManager.GetString(key, ci) ?? string.Empty, values);
        }
    }
}
