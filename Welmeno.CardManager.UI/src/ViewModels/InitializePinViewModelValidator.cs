/*
 * Validates the PIN entries of an InitializePinViewModel with FluentValidation rules that the
 * constructor registers once. Length limits come from IPinActionsService, which is queried with
 * the model's PinInfo on every check, so the bounds follow whichever PIN the model currently
 * describes. Pin is checked only in ProIdQMode, while NewPin and NewPin2 are always checked, and
 * NewPin2 must also equal NewPin.
 */
using FluentValidation;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;
using System;

namespace Welmeno.CardManager.ViewModels
{
	public class
		InitializePinViewModelValidator : AbstractValidator<InitializePinViewModel>
	{
		private readonly IPinActionsService pinActionsService;

		public InitializePinViewModelValidator(IPinActionsService pinActionsService)
		{
			Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));

			this.pinActionsService = pinActionsService;
			CreateRules();
		}

		private void CreateRules()
		{
			RuleFor(m => m.Pin)
				.NotEmpty()
				.When(m => m.ProIdQMode)
				.WithMessage(StringResources.Validation_ValueTooShort)
				.Must(BeValidByMinPinLength)
				.When(m => m.ProIdQMode)
				.WithMessage(StringResources.Validation_ValueTooShort)
				.Must(BeValidByMaxPinLength)
				.When(m => m.ProIdQMode)
				.WithMessage(StringResources.Validation_ValueTooLong);

			RuleFor(m => m.NewPin)
				.NotEmpty()
				.WithMessage(StringResources.Validation_ValueTooShort)
				.Must(BeValidByMinPinLength)
				.WithMessage(StringResources.Validation_ValueTooShort)
				.Must(BeValidByMaxPinLength)
				.WithMessage(StringResources.Validation_ValueTooLong);

			RuleFor(m => m.NewPin2)
				.NotEmpty()
				.WithMessage(StringResources.Validation_ValueTooShort)
				.Must(BeValidByMinPinLength)
				.WithMessage(StringResources.Validation_ValueTooShort)
				.Must(BeValidByMaxPinLength)
				.WithMessage(StringResources.Validation_ValueTooLong)
				.Must(BeSameAsNewPin)
				.WithMessage(StringResources.Validation_ValuesNotEquals);
		}

		private bool BeSameAsNewPin(InitializePinViewModel x, string a)
		{
			// Ordinal comparison is case- and culture-sensitive, so "abc" and "ABC" count as
			// different PINs.
			return (String.Compare(a, x.NewPin, StringComparison.Ordinal) == 0);
		}

		private bool BeValidByMaxPinLength(InitializePinViewModel x, string a)
		{
			// A null model or PinInfo is passed to the service as null rather than being rejected
			// here.
			PinInfo pinInfo = x?.PinInfo;
			int max = pinActionsService.GetMaxLength(pinInfo);
			// A null value counts as length 0, so it passes the maximum check and fails any
			// minimum above 0; for example, with a minimum of 4, a null value gives 0 < 4 and
			// fails.
			int len = a?.Length ?? 0;
			return len <= max;
		}

		private bool BeValidByMinPinLength(InitializePinViewModel x, string a)
		{
			PinInfo pinInfo = x?.PinInfo;
			int min = pinActionsService.GetMinLength(pinInfo);
			int len = a?.Length ?? 0;
			return len >= min;
		}
	}
}
