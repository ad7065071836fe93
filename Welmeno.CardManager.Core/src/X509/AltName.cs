using System;
using System.Linq;

namespace Welmeno.CardManager.X509
{
    /// <summary>
    /// Extension: Alternative name.
    /// </summary>
    public class AltName : IEquatable<AltName>
    {
        /// <summary>
        /// Built once per process from the enum. Undefined is left out, and so is any integer cast
        /// to AltNameType that has no named member.
        /// </summary>
        private static readonly AltNameType[] _allowedTypes =
            Enum.GetValues(typeof(AltNameType))
                .Cast<AltNameType>()
                .Where(x => x != AltNameType.Undefined)
                .ToArray();

        /// <summary>
        /// Creates alternative name.
        /// </summary>
        /// <param name="type">The alternative name type.</param>
        /// <param name="value">The value.</param>
        public AltName(AltNameType type, string value)
        {
            // Rejects Undefined and unnamed enum values, so every instance carries a named type.
            if (!_allowedTypes.Contains(type))
            {
                throw new ArgumentException($"Invalid alternative name type ({type}).", nameof(type));
            }
            Type = type;
            // Value is never null after construction, which ToString, Equals and GetHashCode rely
            // on.
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Gets the alternative name type.
        /// </summary>
        public AltNameType Type { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Uses the enum member name, e.g. "DnsName: host.example".
            return $"{Type}: {Value}";
        }

        /// <summary>
        /// Checks for the equality.
        /// </summary>
        /// <param name="left">The left value.</param>
        /// <param name="right">The right value.</param>
        public static bool Equals(AltName left, AltName right)
        {
            // Same reference, including both null, counts as equal.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            // Ordinal, case-sensitive comparison, so "Host" and "host" differ.
            return left.Type == right.Type && left.Value == right.Value;
        }

        /// <summary>
        /// Checks for the equality.
        /// </summary>
        /// <param name="left">The left value.</param>
        /// <param name="right">The right value.</param>
        public static bool operator ==(AltName left, AltName right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Checks for the inequality.
        /// </summary>
        /// <param name="left">The left value.</param>
        /// <param name="right">The right value.</param>
        public static bool operator !=(AltName left, AltName right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Checks for the equality.
        /// </summary>
        /// <param name="other">Alternative name to compare to this one.</param>
        /// <returns>True if same false otherwise.</returns>
        /// <seealso cref="Equals(AltName)"/>
        public bool Equals(AltName other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Checks for the equality.
        /// </summary>
        /// <param name="obj">Object to compare to.</param>
        /// <returns>True if same false otherwise.</returns>
        /// <seealso cref="Equals(AltName)"/>
        public override bool Equals(object obj)
        {
            return Equals(obj as AltName);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Named type hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal instances hash equally.
            return Type.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
