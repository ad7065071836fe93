/*
 * Anything that exposes an entered password as a SecureString.
 */
using System.Security;

namespace Welmeno.CardManager.Views;

public interface IHavePassword
{
    SecureString Password { get; }
}
