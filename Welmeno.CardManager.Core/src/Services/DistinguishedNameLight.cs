/*
 * Holds distinguished names as lists of type=value components and compares or prints them.
 * DistinguishedNameLight splits a DN string itself, cutting on commas and then on the equals sign
 * while honouring double quotes and backslash escapes; DistinguishedName hands the string to
 * PInvoke.ParseDN instead. Both treat parsed values as already escaped and let each
 * RelativeDistinguishedName derive its other form. Component equality ignores case under the
 * current culture, and whole-name equality also requires the same component order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welmeno.CardManager.Services
{
    internal class DistinguishedNameLight
    {
        public RelativeDistinguishedName[] Components { get; private set; }

        public String RawValue { get; }

        public Boolean IsValid { get; private set; }

        /// <summary>
        /// Maps short DN attribute keys such as CN, OU or STREET to RelativeDistinguishedNameType
        /// values; the default comparer makes key lookup case-sensitive.
        /// </summary>
        private static readonly Dictionary<String, RelativeDistinguishedNameType> rdnMap = new Dictionary<String, RelativeDistinguishedNameType>
        {
            { "E", RelativeDistinguishedNameType.Email },
            { "CN", RelativeDistinguishedNameType.CommonName },
            { "G", RelativeDistinguishedNameType.GivenName },
            { "SN", RelativeDistinguishedNameType.SurName },
            { "T", RelativeDistinguishedNameType.Title },
            { "I", RelativeDistinguishedNameType.Initials },
            { "OU", RelativeDistinguishedNameType.OrganizationalUnitName },
            { "O", RelativeDistinguishedNameType.OrganizationName },
            { "DC", RelativeDistinguishedNameType.DomainComponent },
            { "STREET", RelativeDistinguishedNameType.StreetAddress },
            { "L", RelativeDistinguishedNameType.LocalityName },
            { "ST", RelativeDistinguishedNameType.StateOrProvinceName },
            { "C", RelativeDistinguishedNameType.CountryName },
            { "UID", RelativeDistinguishedNameType.UserId },
        };

        public DistinguishedNameLight(String dnName)
        {
            Guard.ThrowIfNullOrEmpty(dnName, nameof(dnName));

            this.RawValue = dnName;
            // Parsing runs in the constructor, so a malformed DN surfaces as a FormatException
            // from new rather than later.
            this.Parse();
        }

        private void Parse() => this.Components = this.GetComponents(this.RawValue);
        
        public override String ToString() => this.ToString(RelativeDistinguishedNameOrder.Default);

        public String ToString(RelativeDistinguishedNameOrder order)
        {
            // Default and Network keep the components in string order; Alphabetical sorts by Type,
            // then EscapedValue; any other value throws NotImplementedException.
            IEnumerable<RelativeDistinguishedName> components = order switch
            {
                RelativeDistinguishedNameOrder.Default or RelativeDistinguishedNameOrder.Network => this.Components,
                RelativeDistinguishedNameOrder.Alphabetical => this.Components.OrderBy(c => c.Type).ThenBy(c => c.EscapedValue),
                _ => throw new NotImplementedException($"Not implemented ordering {order}")
            };

            return this.ToString(components);
        }
        
        private String ToString(IEnumerable<RelativeDistinguishedName> components, String separator = ", ")
        {
            var sb = new StringBuilder();

            // The separator starts empty so the first component gets no leading separator; for
            // CN=A and O=B the result is "CN=A, O=B".
            var currentSeparator = String.Empty;

            foreach (var dnComponent in components)
            {
                sb.Append($"{currentSeparator}{dnComponent.Type}={dnComponent.EscapedValue}");

                if (String.IsNullOrEmpty(currentSeparator))
                {
                    currentSeparator = separator;
                }
            }
            
            return sb.ToString().Trim();
        }

        /// <summary>
        /// For "CN=John, O=Acme" the pieces are "CN=John" and " O=Acme", which split and trim to
        /// CN/John and O/Acme.
        /// </summary>
        private RelativeDistinguishedName[] GetComponents(String distinguishedName)
        {
            var components = this.Split(distinguishedName, ',');

            var rdnComponentCollection = new RelativeDistinguishedName[components.Length];
            for (int i = 0; i < components.Length; i++)
            {
                var tokens = this.Split(components[i], '=');
                // Exactly two tokens are required, so a second unquoted, unescaped '=' as in
                // "CN=a=b", a piece with no '=' or an empty piece all throw FormatException.
                if (tokens.GetLength(0) != 2)
                {
                    throw new FormatException($"Invalid DN format for value: {distinguishedName}");
                }

                var key = tokens[0].Trim();
                if (key.Length == 0)
                {
                    throw new FormatException($"Invalid DN format for value: {distinguishedName}");
                }

                var val = tokens[1].Trim();
                if (val.Length == 0)
                {
                    throw new FormatException($"Invalid DN format for value: {distinguishedName}");
                }

                rdnComponentCollection[i] = new RelativeDistinguishedName(key, val, isEscaped: true);
            }

            return rdnComponentCollection;
        }

        /// <summary>
        /// A double quote toggles the in-quote state, a backslash skips the next character, and the
        /// delimiter cuts only outside quotes. Quotes and backslashes stay in the pieces. An empty
        /// input returns an empty array because the loop never runs.
        /// </summary>
        private String[] Split(String distinguishedName, Char delim)
        {
            var inquote = false;
            var quote = '\"';
            var escChar = '\\';
            var pos = 0;

            var rdnComponentCollection = new System.Collections.ArrayList();

            for (var i = 0; i < distinguishedName.Length; i++)
            {
                var ch = distinguishedName[i];

                if (ch == quote)
                    inquote = !inquote;
                else if (ch == escChar)
                {
                    if (i < (distinguishedName.Length - 1))
                        i++;
                }
                else if ((!inquote) && (ch == delim))
                {
                    rdnComponentCollection.Add(distinguishedName.Substring(pos, i - pos));
                    pos = i + 1;
                }

                // The remainder is added at the final character; if the delimiter is last, this
                // adds an empty piece, e.g. "A,B," gives "A", "B" and "".
                if (i == (distinguishedName.Length - 1))
                {
                    // A quote still open at the end means the string is unbalanced, so the whole
                    // DN is rejected.
                    if (inquote)
                        throw new FormatException($"Invalid DN format for value: {distinguishedName}");

                    rdnComponentCollection.Add(distinguishedName.Substring(pos, i - pos + 1));
                }
            }

            var s = new String[rdnComponentCollection.Count];

            for (var j = 0; j < rdnComponentCollection.Count; j++)
                s[j] = (String)rdnComponentCollection[j];

            return s;
        }
    }

    public class RelativeDistinguishedName
    {
        public String Type { get; protected set; }

        public String EscapedValue { get; protected set; }

        public String UnescapedValue { get; protected set; }

        public String WholeComponent => $"{Type}={EscapedValue}";

        public RelativeDistinguishedName(String key, String value, Boolean isEscaped)
        {
            try
            {
                this.Type = key;

                // A value of exactly two double quotes is stored unchanged in both forms without
                // calling PInvoke.
                if (value.Equals("\"\"", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.EscapedValue = value;
                    this.UnescapedValue = value;
                }
                else if (isEscaped)
                {
                    this.EscapedValue = value;
                    this.UnescapedValue = PInvoke.UnquoteRDN(value);
                }
                else
                {
                    this.EscapedValue = PInvoke.QuoteRDN(value);
                    this.UnescapedValue = value;
                }

            }
            catch (System.ComponentModel.Win32Exception)
            {
                // If quoting or unquoting raises Win32Exception, both forms fall back to the value
                // as passed in, so the component is still created.
                this.EscapedValue = value;
                this.UnescapedValue = value;
            }
        }

        /// <summary>
        /// Equality compares Type=EscapedValue text ignoring case, and GetHashCode uses the same
        /// comparer on the same text, so equal components hash alike.
        /// </summary>
        public override Boolean Equals(Object obj) => obj is RelativeDistinguishedName other && other.WholeComponent.Equals(this.WholeComponent, StringComparison.CurrentCultureIgnoreCase);

        public override Int32 GetHashCode() => StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.WholeComponent);

        public override String ToString() => this.WholeComponent;
    }

    public class DistinguishedName
    {
        public RelativeDistinguishedName[] Components { get; }

        public String RawValue { get; }

        public DistinguishedName(String distinguishedName)
        {
            try
            {
                this.RawValue = distinguishedName;
                var components = new List<RelativeDistinguishedName>();

                // use PInvoke because DNs can have escaped values
                var dn = PInvoke.ParseDN(distinguishedName);

                foreach (var item in dn)
                {
                    components.Add(new RelativeDistinguishedName(item.Key, item.Value, true));
                }

                this.Components = components.ToArray();
                
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // ParseDN failures reported as Win32Exception are rethrown as FormatException with
                // the original as inner exception.
                throw new FormatException("Invalid DN format", ex);
            }
        }

        public DistinguishedName(IEnumerable<RelativeDistinguishedName> dnComponents)
        {
            this.Components = dnComponents.ToArray();
            // RawValue is rebuilt by joining each Type=EscapedValue with ", ", so it may differ in
            // spacing from any string the components came from.
            this.RawValue = this.ToString(this.Components);
        }

        public Boolean Contains(RelativeDistinguishedName dnComponent) => this.Components.Contains(dnComponent);

        /// <summary>
        /// Components are compared pairwise by position, so CN=A, O=B does not equal O=B, CN=A.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (obj is DistinguishedName other)
            {
                // the components should be in the same order
                if (this.Components.Length == other.Components.Length)
                {
                    for (var i = 0; i < this.Components.Length; i++)
                    {
                        if (!this.Components[i].Equals(other.Components[i])) return false;
                    }

                    return true;
                }
                return false;
            }

            return false;
        }

        public override Int32 GetHashCode() => StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.ToString(this.Components));

        public override String ToString() => this.ToString(RelativeDistinguishedNameOrder.Default);

        internal String ToString(RelativeDistinguishedNameOrder order)
        {
            // Unlike DistinguishedNameLight, the alphabetical order breaks ties on UnescapedValue
            // rather than EscapedValue.
            IEnumerable<RelativeDistinguishedName> components = order switch
            {
                RelativeDistinguishedNameOrder.Default or RelativeDistinguishedNameOrder.Network => this.Components,
                RelativeDistinguishedNameOrder.Alphabetical => this.Components.OrderBy(c => c.Type).ThenBy(c => c.UnescapedValue),
                _ => throw new NotImplementedException($"Not implemented ordering {order}")
            };

            return this.ToString(components);
        }

        private String ToString(IEnumerable<RelativeDistinguishedName> components, String separator = ", ")
        {
            var componentList = new List<String>();
            foreach (var dnComponent in components)
            {
                componentList.Add(dnComponent.WholeComponent);
            }

            return String.Join(separator, componentList.ToArray());
        }
    }
}
