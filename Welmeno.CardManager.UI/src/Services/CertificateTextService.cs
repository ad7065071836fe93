/*
 * Turns certificate data into display text: it pulls the common name or all values out of a
 * distinguished name, makes a string usable as a file name, and builds a localized status text
 * from a verification result. Each distinguished name method parses with DistinguishedName,
 * returns the input unchanged when it is null or whitespace, and returns null when parsing yields
 * no components.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Security.Cryptography.X509Certificates;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
	/// <summary>
	/// Implements methods to process certificate texts.
	/// </summary>
	[LoggingAspect]
	public class CertificateTextService : ICertificateTextService
	{
		/// <summary>
		/// Gets or sets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		public global::Castle.Core.Logging.ILogger Logger { get; set; }

		/// <summary>
		/// This single underscore replaces each run of invalid file name characters and any
		/// trailing dots.
		/// </summary>
		public const string FileNameReplaceChar = "_";

		/// <summary>
		/// Constructor.
		/// </summary>
		public CertificateTextService()
		{
			Logger = global::Castle.Core.Logging.NullLogger.Instance;
		}

		/// <inheritdoc />
        [return: SkipLogging]
        public string GetDnCommonName([SkipLogging] string distinguishedName)
		{
			if (string.IsNullOrEmpty(distinguishedName?.Trim()))
				return distinguishedName;

			var dn = new DistinguishedName(distinguishedName);
			if ((dn.Components == null) || (dn.Components.Length == 0))
				return null;

			// The first component whose type, trimmed and upper-cased, is "CN" wins, and null is
			// returned when there is none.
			var commonName = Array.Find(dn.Components, x => x.Type.Trim().ToUpper() == "CN");
			return commonName?.UnescapedValue;
		}

		/// <inheritdoc />
        [return: SkipLogging]
        public string GetDnValuesWithoutIdentificators([SkipLogging] string distinguishedName)
		{
			if (string.IsNullOrEmpty(distinguishedName?.Trim()))
				return distinguishedName;

			var dn = new DistinguishedName(distinguishedName);
			if ((dn.Components == null) || (dn.Components.Length == 0))
				return null;

			var result = new StringBuilder();
			var first = true;
			// Components are ordered by type name. For example, "O=Org, CN=User" gives "User,
			// Org".
			var components = dn.Components.OrderBy(k => k.Type);
			foreach (var component in components)
			{
				// Values that are blank or exactly two double quotes are skipped, and the
				// separator is added only between kept values.
				if (!string.IsNullOrWhiteSpace(component.UnescapedValue) &&
				    !component.UnescapedValue.Equals("\"\""))
				{
					if (first == true)
						first = false;
					else
						result.Append(", ");
					result.Append(component.UnescapedValue);
				}
			}
			return result.ToString();
		}

		/// <inheritdoc />
		public string GetValidFileName(string fileName)
		{
			if (string.IsNullOrEmpty(fileName?.Trim()))
				return fileName;

			// The invalid characters are escaped so they can sit inside a regex character class.
			var invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
			// The first alternative turns trailing dots, with any invalid characters before them,
			// into one "_". The second turns each run of invalid characters into one "_". For
			// example, "a/b:c." becomes "a_b_c_".
			var invalidFilePathRegularChars = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
			var invalidFilePathRegularCharsRegex = Regex.Replace(fileName, invalidFilePathRegularChars, FileNameReplaceChar);
			return invalidFilePathRegularCharsRegex;
		}

		/// <inheritdoc />
        [return: SkipLogging]
        public string GetCertificateState([SkipLogging] X509Certificate2 cert, CertificateVerificationResult verificationResult, bool diagnostic = false)
		{
			var resourceManager = Resources.StringResources.ResourceManager;
			// Diagnostic text always uses en-US resources; otherwise the current culture is used.
			var cultureInfo = diagnostic ? System.Globalization.CultureInfo.GetCultureInfo("en-US") : System.Globalization.CultureInfo.CurrentCulture;
			if (verificationResult == null)
			{
				return resourceManager.GetString("CertificateTextService_CertificateState_Unknown", cultureInfo);
			}
			if (verificationResult.IsValid)
			{
				return resourceManager.GetString("CertificateTextService_CertificateState_Valid", cultureInfo);
			}
			var list = new System.Collections.Generic.List<string>();
			if (verificationResult.CertificateHasInvalidPathFlag())
			{
				list.Add(resourceManager.GetString("CertificateTextService_CertificateState_InvalidChainPath", cultureInfo));
			}
			// The revocation status reason is added only when the certificate carries this
			// extension.
			var extension = cert.Extensions.FindExtension("2.5.29.31");
			if (extension != null && verificationResult.CertificateHasInvalidRevocationStatusFlag())
			{
				list.Add(resourceManager.GetString("CertificateTextService_CertificateState_InvalidRevocationStatus", cultureInfo));
			}
			if (verificationResult.CertificateIsRevoked())
			{
				list.Add(resourceManager.GetString("CertificateTextService_CertificateState_Revoked", cultureInfo));
			}
			var now = DateTime.Now;
			// The validity window is checked against the local current time, and a certificate
			// that is not yet valid is reported with the same expired text.
			if (cert.NotBefore > now || cert.NotAfter < now)
			{
				list.Add(resourceManager.GetString("CertificateTextService_CertificateState_Expired", cultureInfo));
			}
			// A result that is not valid but matches none of these checks is still reported as
			// valid; otherwise the reasons are joined with ", ".
			if (list.Count == 0)
			{
				return resourceManager.GetString("CertificateTextService_CertificateState_Valid", cultureInfo);
			}
			string text = string.Join(", ", list);
			return text;
		}
	}
}
