using System;
using System.Runtime.CompilerServices;

namespace Welmeno.CardManager
{
    /// <summary>
    /// Argument checks that throw the standard argument exceptions, naming the offending parameter.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throws if null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name; when left out, the expression passed as the value.</param>
        /// <returns>The value.</returns>
        public static T ThrowIfNull<T>(T value, [CallerArgumentExpression(nameof(value))] string name = null)
        {
            if (value == null) throw new ArgumentNullException(name);
            return value;
        }

        /// <summary>
        /// Throws if empty or null.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void ThrowIfNullOrEmpty(string value, string name)
        {
            // An empty string also raises ArgumentNullException, not ArgumentException, so callers
            // see one exception type for both cases.
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(name);
        }

        /// <summary>
        /// Throws if empty.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="name">The name.</param>
        public static void ThrowIfEmpty(Guid value, string name)
        {
            // The name goes only into the message; ParamName stays unset because no parameter name
            // is passed separately.
            if (Guid.Empty.Equals(value)) throw new ArgumentException(name + " is empty GUID.");
        }
    }
}
