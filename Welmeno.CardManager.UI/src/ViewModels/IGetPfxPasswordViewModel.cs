/*
 * Dialog view model that exposes the PFX password as a get-only SecureString.
 */
using System.Security;

namespace Welmeno.CardManager.ViewModels;

public interface IGetPfxPasswordViewModel : IDialogViewModel
{
    SecureString Password { get; }
}
