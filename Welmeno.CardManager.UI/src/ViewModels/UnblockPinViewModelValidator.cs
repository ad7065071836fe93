/*
 * Validates the unblock-PIN form with FluentValidation. The PIN used to unblock is length-checked
 * against the limits of UnblockedByPinObject, while the new PIN and its repetition are checked
 * against the limits of UnblockedPinObject. The repetition must also equal the new PIN exactly.
 * The limits are asked from the injected pin actions service at each check, so they follow
 * whichever PIN objects the view model holds at that moment.
 */
using FluentValidation;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels;

public class UnblockPinViewModelValidator : AbstractValidator<UnblockPinViewModel>
{

    /// <summary>
    /// Gives the minimum and maximum length for a PinInfo and is queried on every rule check rather
    /// than cached.
    /// </summary>
    private readonly IPinActionsService pinActionsService;

    public UnblockPinViewModelValidator(IPinActionsService pinActionsService)
    {
        Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));

        this.pinActionsService = pinActionsService;

        CreateRules();
    }

    /// <summary>
    /// NotEmpty reuses the too-short message, so an empty field and a short one show the same text.
    /// Both bounds are inclusive: with min 4 and max 8, "123" fails the minimum, "1234" and
    /// "12345678" pass, and "123456789" fails the maximum.
    /// </summary>
    private void CreateRules()
    {
        // UnblockByPin

        RuleFor(m => m.UnblockByPin)
            .NotEmpty()
            .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByUnblockedByMinPinLength)
            .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByUnblockedByMaxPinLength)
            .WithMessage(StringResources.Validation_ValueTooLong);

        // NewPin

        RuleFor(m => m.NewPin)
            .NotEmpty()
            .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByUnblockedMinPinLength)
            .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByUnblockedMaxPinLength)
            .WithMessage(StringResources.Validation_ValueTooLong);

        // NewPin2

        RuleFor(m => m.NewPin2)
            .NotEmpty()
            .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByUnblockedMinPinLength)
            .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByUnblockedMaxPinLength)
            .WithMessage(StringResources.Validation_ValueTooLong)
            .Must(BeSameAsNewPin)
            .WithMessage(StringResources.Validation_ValuesNotEquals);
    }

    private bool BeSameAsNewPin(UnblockPinViewModel x, string a)
    {
        // Ordinal comparison, so case and culture never make different strings equal; "12ab" does
        // not match "12AB".
        return string.Compare(a, x.NewPin, StringComparison.Ordinal) == 0;
    }

    private bool BeValidByUnblockedByMaxPinLength(UnblockPinViewModel x, string a)
    {
        Welmeno.CardManager.Card.Info.PinInfo? pinInfo = x?.UnblockedByPinObject;
        int maxLength = pinActionsService.GetMaxLength(pinInfo);
        // A null string counts as length 0, and a null view model passes a null PinInfo to the
        // service.
        return ((a?.Length ?? 0) <= maxLength);
    }

    private bool BeValidByUnblockedByMinPinLength(UnblockPinViewModel x, string a)
    {
        Welmeno.CardManager.Card.Info.PinInfo? pinInfo = x?.UnblockedByPinObject;
        int minLength = pinActionsService.GetMinLength(pinInfo);
        return ((a?.Length ?? 0) >= minLength);
    }

    private bool BeValidByUnblockedMaxPinLength(UnblockPinViewModel x, string a)
    {
        Welmeno.CardManager.Card.Info.PinInfo? pinInfo = x?.UnblockedPinObject;
        int maxLength = pinActionsService.GetMaxLength(pinInfo);
        return ((a?.Length ?? 0) <= maxLength);
    }

    private bool BeValidByUnblockedMinPinLength(UnblockPinViewModel x, string a)
    {
        Welmeno.CardManager.Card.Info.PinInfo? pinInfo = x?.UnblockedPinObject;
        int minLength = pinActionsService.GetMinLength(pinInfo);
        return ((a?.Length ?? 0) >= minLength);
    }
}
