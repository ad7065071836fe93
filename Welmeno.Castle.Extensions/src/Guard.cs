/*
 * Throws ArgumentNullException carrying the given parameter name when a value is null.
 */
using System;

namespace Welmeno.Castle.Extensions
{
    internal class Guard
    {
        public static void ThrowIfNull(object value, string name)
        {
            if (value is null) {
                throw new ArgumentNullException(name);
            }
        }
    }
}
