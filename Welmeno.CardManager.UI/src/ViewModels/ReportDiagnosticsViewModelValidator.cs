/*
 * FluentValidation rules for the report-diagnostics form: first name, last name, email, phone and
 * description are all required, and email and phone also get a format check. Every error message
 * is fetched from the localization service once, when the constructor builds the rules, so the
 * message texts are fixed for the validator's lifetime.
 */
using FluentValidation;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    public class ReportDiagnosticsViewModelValidator : AbstractValidator<ReportDiagnosticsViewModel>
    {
        private readonly ILocalizationService localizationService;

        /// <summary>
        /// Allows an optional leading "+", then digit groups that may be parenthesised and are
        /// separated by at most one space, hyphen or dot, then an optional " x12" or " ext. 12"
        /// suffix. Both "+420 123 456 789" and "123-456 x12" match. The lookbehind rejects a
        /// parenthesised first group after a leading "+", so "+(420)" fails.
        /// </summary>
        private const string PhoneRegex = @"^(\+\s?)?((?<!\+.*)\(\+?\d+([\s\-\.]?\d+)?\)|\d+)([\s\-\.]?(\(\d+([\s\-\.]?\d+)?\)|\d+))*(\s?(x|ext\.?)\s?\d+)?$";

        public ReportDiagnosticsViewModelValidator(ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.localizationService = localizationService;

            // Rules are built after the service is stored because CreateRules reads
            // localizationService for every message.
            CreateRules();
        }

        private void CreateRules()
        {
            RuleFor(m => m.FirstName)
                .NotEmpty().WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Name"));
            RuleFor(m => m.LastName)
                .NotEmpty().WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Surname"));
            
            // In the AspNetCoreCompatible mode, the email check only requires one "@" that is
            // neither the first nor the last character. For example, "a@b" passes.
            RuleFor(m => m.Email)
                .NotEmpty().WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Email1"))
                .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible).WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Email2"))
                ;

            RuleFor(m => m.Phone)
                .NotEmpty().WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Phone1"))
                .Matches(PhoneRegex).WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Phone2"))
            ;

            RuleFor(m => m.Description)
                .NotEmpty().WithMessage(localizationService.GetLocalizedText("ReportDiagnosticsView_Tooltip_Description"));
        }
    }
}
