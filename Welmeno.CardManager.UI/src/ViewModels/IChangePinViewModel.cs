/*
 * Contract for a PIN-change screen: a settable title, the PinInfo being changed, and a Regex that
 * valid PINs must match.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.ViewModels;

public interface IChangePinViewModel : IRunnableViewModel
{
    string ViewTitle { get; set; }
    PinInfo PinInfo { get; }
    Regex ValidPinValidationRegex { get; }
}
