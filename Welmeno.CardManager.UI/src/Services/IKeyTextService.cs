/*
 * Turns nullable KeySpecs into a key-usage string, short by default or long.
 */
using System.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.Card.Win32.KSP;

namespace Welmeno.CardManager.Services
{
    public interface IKeyTextService
    {
        string GetKeyUsageString(KeySpecs? keySpecs, bool longVersion = false);
    }
}
