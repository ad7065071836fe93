/*
 * Dialog view model with a settable PinInfo that exposes the entered PIN as a get-only
 * SecureString.
 */
using System.Security;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.ViewModels;

public interface IGetPinPasswordViewModel : IDialogViewModel
{
    SecureString Password { get; }

    PinInfo PinInfo { get; set; }
}
