/*
 * Contract for a PIN initialization screen with the same shape as IChangePinViewModel: a title,
 * the PinInfo and a Regex that valid PINs must match.
 */
using System.Text.RegularExpressions;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.ViewModels;

public interface IInitializePinViewModel : IRunnableViewModel
{
    string ViewTitle { get; set; }
    PinInfo PinInfo { get; }
    Regex ValidPinValidationRegex { get; }
}
