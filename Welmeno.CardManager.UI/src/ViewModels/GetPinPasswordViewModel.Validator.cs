/*
 * Validates the PIN entered in GetPinPasswordViewModel with FluentValidation. The password must
 * first be non-empty, then at least and at most the lengths the PIN actions service reports for
 * the model's PinInfo. Failure messages come from localized templates filled with PIN data.
 */
namespace Welmeno.CardManager.ViewModels;

using System.Security;
using Card.Info;
using Extensions;
using FluentValidation;
using FluentValidation.Results;
using Services;

public class GetPinPasswordViewModelValidator : FluentValidation.AbstractValidator<GetPinPasswordViewModel>
{
    private readonly IPinActionsService pinActionsService;
    private readonly ILocalizationService localizationService;

    public GetPinPasswordViewModelValidator(IPinActionsService pinActionsService, ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
        Guard.ThrowIfNull(localizationService, nameof(localizationService));
        this.pinActionsService = pinActionsService;
        this.localizationService = localizationService;

        CreateRules();
    }

    private void CreateRules()
    {
        // CascadeMode.Stop halts at the first failing check, so at most one message is produced.
        // An empty PIN yields the Info-severity empty message, while length failures keep the
        // default severity. Example: with a minimum of 4 and a maximum of 8, a 3-character PIN
        // fails the minimum check, and the maximum check never runs.
        this.RuleFor(m => m.Password)
            .Configure(c => { c.CascadeMode = CascadeMode.Stop; })
            .Must(this.BeNotEmpty)
            .WithMessage((m) => GetEmptyMessage(m))
            .WithSeverity(Severity.Info)
            .Must(this.BeValidByMinPinLength)
            .WithMessage((m) => GetMinLengthMessage(m))
            .Must(this.BeValidByMaxPinLength)
            .WithMessage((m) => GetMaxLengthMessage(m));
    }

    private bool BeNotEmpty(GetPinPasswordViewModel x, SecureString a)
    {
        return a != null && a.Length > 0;
    }

    private bool BeValidByMaxPinLength(GetPinPasswordViewModel x, SecureString a)
    {
        // Cards reported as unknown skip this length check, so any non-empty PIN passes.
        if (x.PinInfo.Card.IsUnknownCard())
        {
            return true;
        }

        var pinInfo = x?.PinInfo;
        int maxLength = this.pinActionsService.GetMaxLength(pinInfo);
        // Lengths are SecureString character counts, and a null password counts as 0.
        return (a?.Length ?? 0) <= maxLength;
    }

    private bool BeValidByMinPinLength(GetPinPasswordViewModel x, SecureString a)
    {
        if (x.PinInfo.Card.IsUnknownCard())
        {
            return true;
        }

        var pinInfo = x?.PinInfo;
        int minLength = this.pinActionsService.GetMinLength(pinInfo);
        return (a?.Length ?? 0) >= minLength;
    }

    private string GetEmptyMessage(GetPinPasswordViewModel m)
    {
        return string.Format(this.localizationService.GetLocalizedText("GetPinPasswordView_PinPassword_Empty", m.PinInfo?.TryLimit));
    }

    private string GetMinLengthMessage(GetPinPasswordViewModel m)
    {
        // The PIN's name fills the template's placeholder.
        return string.Format(this.localizationService.GetLocalizedText("GetPinPasswordView_PinPassword_MinLengthNotValid"), m.PinInfo?.Name);
    }

    private string GetMaxLengthMessage(GetPinPasswordViewModel m)
    {
        return string.Format(this.localizationService.GetLocalizedText("GetPinPasswordView_PinPassword_MaxLengthNotValid"), m.PinInfo?.Name);
    }
}
