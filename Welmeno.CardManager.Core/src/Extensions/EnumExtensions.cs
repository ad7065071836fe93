/*
 * Tests an enum value against several candidates. HasAnyFlag is true if all bits of any candidate
 * are set, and HasAnyValue is true if the value equals any candidate.
 */
using System;
using System.Linq;

namespace Welmeno.CardManager.Extensions
{
    public static class EnumExtensions
    {
        public static bool HasAnyFlag(this Enum entry, params Enum[] flags)
        {
            return flags.Any(entry.HasFlag);
        }

        public static bool HasAnyValue(this Enum entry, params Enum[] flags)
        {
            return flags.Any(entry.Equals);
        }
    }
}
