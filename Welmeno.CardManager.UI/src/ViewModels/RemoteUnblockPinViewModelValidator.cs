/*
 * Validates the remote PIN unblock form using FluentValidation rules that the constructor builds
 * once. The challenge and cryptogram must not be empty. Both new PIN entries must not be empty and
 * must meet the minimum length only when the reader has no PIN pad. The maximum length always
 * applies. The second entry must also match the first exactly. The length limits come from the
 * injected PIN service for the model's PinInfo.
 */
using System;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;
using FluentValidation;

namespace Welmeno.CardManager.ViewModels;

public class RemoteUnblockPinViewModelValidator : AbstractValidator<RemoteUnblockPinViewModel>
{
    /// <summary>
    /// Supplies the length limits that the Must predicates read each time validation runs.
    /// </summary>
    private readonly IPinActionsService pinActionsService;

    public RemoteUnblockPinViewModelValidator(IPinActionsService pinActionsService)
    {
        Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
        this.pinActionsService = pinActionsService;

        // The rules are registered here, so the service must already be assigned before this call.
        CreateRules();
    }

    private void CreateRules()
    {
        // ChallengeText
        RuleFor(m => m.ChallengeText)
            .NotEmpty();

        //CryptogramText
        RuleFor(m => m.CryptogramText)
            .NotEmpty().WithMessage(StringResources.Validation_CryptogramText_ValueEmpty);

        // NewPin
        RuleFor(m => m.NewPin)
            .NotEmpty()
                .When(m => !m.IsPinPadReader)
            .Must(BeValidByMinPinLength)
                .When(m => !m.IsPinPadReader)
                .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByMaxPinLength)
            .WithMessage(StringResources.Validation_ValueTooLong);

        // NewPin2
        RuleFor(m => m.NewPin2)
            .NotEmpty()
                .When(m => !m.IsPinPadReader)
            .Must(BeValidByMinPinLength)
                .When(m => !m.IsPinPadReader)
                .WithMessage(StringResources.Validation_ValueTooShort)
            .Must(BeValidByMaxPinLength)
                .WithMessage(StringResources.Validation_ValueTooLong)
            .Must(BeSameAsNewPin)
            .WithMessage(StringResources.Validation_ValuesNotEquals);
    }

    /// <summary>
    /// Ordinal comparison, so case and culture variants count as different PINs.
    /// </summary>
    private bool BeSameAsNewPin(RemoteUnblockPinViewModel x, string a)
    {
        return string.Compare(a, x.NewPin, StringComparison.Ordinal) == 0;
    }

    private bool BeValidByMaxPinLength(RemoteUnblockPinViewModel x, string a)
    {
        PinInfo pinInfo = x?.PinInfo;

        int length = pinActionsService.GetMaxLength(pinInfo);
        // A null PIN counts as length 0, so it passes any maximum.
        return (a?.Length ?? 0) <= length;
    }

    /// <summary>
    /// If GetMinLength returns 4, then "123" fails and "1234" passes. A null PIN has length 0 and
    /// fails any positive minimum.
    /// </summary>
    private bool BeValidByMinPinLength(RemoteUnblockPinViewModel x, string a)
    {
        PinInfo pinInfo = x?.PinInfo;

        int length = pinActionsService.GetMinLength(pinInfo);
        return (a?.Length ?? 0) >= length;
    }
}
