/*
 * Validates the three PIN fields of a change-PIN view model with FluentValidation. The current
 * PIN, the new PIN and its repetition must each be non-empty and have a length within bounds that
 * the injected PIN actions service works out from the model's PinInfo. The repetition must also
 * match the new PIN exactly. The rules are registered once in the constructor, and their
 * predicates read the service only when validation runs.
 */
using System;
using FluentValidation;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    public class ChangePinViewModelValidator : AbstractValidator<ChangePinViewModel>
    {
        private readonly IPinActionsService pinActionsService;

        public ChangePinViewModelValidator(IPinActionsService pinActionsService)
        {
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));

            this.pinActionsService = pinActionsService;

            CreateRules();
        }

        private void CreateRules()
        {
            // An empty value and a value that is too short both report ValueTooShort, so the user
            // sees the same message for either case.
            RuleFor(m => m.Pin)
                .NotEmpty()
                .WithMessage(Resources.StringResources.Validation_ValueTooShort)
                .Must(BeValidByMinPinLength)
                .WithMessage(Resources.StringResources.Validation_ValueTooShort)
                .Must(BeValidByMaxPinLength)
                .WithMessage(Resources.StringResources.Validation_ValueTooLong);

            RuleFor(m => m.NewPin)
                .NotEmpty()
                .WithMessage(Resources.StringResources.Validation_ValueTooShort)
                .Must(BeValidByMinPinLength)
                .WithMessage(Resources.StringResources.Validation_ValueTooShort)
                .Must(BeValidByMaxPinLength)
                .WithMessage(Resources.StringResources.Validation_ValueTooLong);

            // NewPin2 gets the same length rules as NewPin, plus an exact-match rule against
            // NewPin.
            RuleFor(m => m.NewPin2)
                .NotEmpty()
                .WithMessage(Resources.StringResources.Validation_ValueTooShort)
                .Must(BeValidByMinPinLength)
                .WithMessage(Resources.StringResources.Validation_ValueTooShort)
                .Must(BeValidByMaxPinLength)
                .WithMessage(Resources.StringResources.Validation_ValueTooLong)
                .Must(BeSameAsNewPin)
                .WithMessage(Resources.StringResources.Validation_ValuesNotEquals);
        }

        /// <summary>
        /// The ordinal comparison is case- and culture-sensitive, char by char, so "1a" and "1A"
        /// differ. Two null strings compare equal, but NotEmpty already rejects null.
        /// </summary>
        private bool BeSameAsNewPin(ChangePinViewModel x, string a)
        {
            return string.Compare(a, x.NewPin, StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// For a Number PIN the service maximum is doubled: a service maximum of 8 accepts up to 16
        /// characters. For any other type, or when PinInfo is null, the service value is used
        /// unchanged. A null value counts as length 0.
        /// </summary>
        private bool BeValidByMaxPinLength(ChangePinViewModel x, string a)
        {
            var pinInfo = x?.PinInfo;
            var l = pinInfo != null && pinInfo.Type == Card.Win32.MD.PinType.Number ?
                pinActionsService.GetMaxLength(pinInfo) * 2 :
                pinActionsService.GetMaxLength(pinInfo);

            return (a?.Length ?? 0) <= l;
        }

        /// <summary>
        /// A null value counts as length 0, so it fails whenever the service minimum is above zero.
        /// A null model passes a null PinInfo to the service.
        /// </summary>
        private bool BeValidByMinPinLength(ChangePinViewModel x, string a)
        {
            var pinInfo = x?.PinInfo;
            var l = pinActionsService.GetMinLength(pinInfo);

            return (a?.Length ?? 0) >= l;
        }
    }
}
