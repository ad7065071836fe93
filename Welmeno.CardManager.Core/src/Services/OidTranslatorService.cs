/*
 * Returns the friendly name for an OID by building an Oid2 from the given string with
 * OidGroupEnum.AllGroups and a false flag. Whenever that name is null, or building the Oid2
 * throws, it returns the input OID unchanged.
 */
using System.Security.Cryptography;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Zajišťuje překlad OID.
    /// </summary>
    [Aspects.LoggingAspect]
    public class OidTranslatorService : IOidTranslatorService
    {
        /// <summary>
        /// Inicializuje novou instanci.
        /// </summary>
        public OidTranslatorService() => this.Logger = NullLogger.Instance;

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <inheritdoc />
        public string ToFriendlyName(string oid)
        {
            try
            {
                var oidInfo = new Oid2(
                    oid,
                    OidGroupEnum.AllGroups,
                    false);

                return oidInfo.FriendlyName ?? oid;
            }
            catch (Exception ex)
            {
                // Any exception is logged as an error and swallowed, so callers get the original
                // OID back instead of an exception.
                this.Logger.Error(
                    $"Oid translate error: {ex.Message}",
                    ex);
                return oid;
            }
        }
    }
}
