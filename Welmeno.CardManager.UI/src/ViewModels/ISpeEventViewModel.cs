/*
 * Dialog state for an SPE event. It holds texts, images and visibility flags for the
 * authentication PIN and for up to two new-PIN fields, the arrow shown for each field, and the
 * remaining-attempts notice. It also carries logo and PIN-pad images, whether the reader lacks a
 * display, the current SpeMode and ActualSpeInput, and an optional cancel delegate. CloseDialog
 * and Restart act on the dialog from outside.
 */
using System.Windows;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

public interface ISpeEventViewModel : IDialogViewModel
{
    string? AttemptsRemainingText { get;set; }
    bool AttemptsRemainingTextVisible { get;set; }

    string? AttemptsRemainingImage { get;set; }
    bool ReaderWithoutDisplay { get;set; }
    string? LogoEopImage { get;set; }

    string? ArrowImage { get;set; }
    string? PinPadImage { get;set; }

    bool AuthPinArrowVisible { get;set; }
    bool NewPinArrowVisible { get;set; }
    bool NewPin2ArrowVisible { get;set; }

    string? AuthPinName { get;set; }
    string? AuthPinLabel { get; set; }
    string? AuthPinValue { get; set; }
    bool AuthPinVisible { get; set; }

    string? InstructionText { get;set; }

    string? NewPin2Label { get;set; }
    string? NewPin2Value { get;set; }
    bool NewPin2Visible { get;set; }

    string? NewPinName { get;set; }
    string? NewPinLabel { get;set; }
    string? NewPinValue { get;set; }
    bool NewPinVisible { get;set; }
    string? Text { get;set; }

    SpeMode SpeMode { get;set; }

    ActualSpeInput ActualInput { get;set; }

    /// <summary>
    /// Nullable, so there may be no cancel handler; CanCancelInput is a separate flag.
    /// </summary>
    SpeCancelRequestDelegate? CancelRequestDelegate { get;set; }

    bool CanCancelInput { get;set; }

    void CloseDialog();
    void Restart(RestartSpeEvent restartEvent);
}
