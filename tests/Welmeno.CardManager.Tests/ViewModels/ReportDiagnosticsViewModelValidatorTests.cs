/*
 * Checks the support-form validator on forms that hold a name, an email and a phone number, and
 * expects the first error message, which Texts reports as its resource key. The rows cover a
 * missing name, a missing or malformed address, a missing phone, a phone with letters or a bracket
 * after the plus, and three accepted phone layouts.
 */
using Welmeno.CardManager.ViewModels;
using Xunit;
using static Welmeno.CardManager.Tests.ViewModels.Forms;

namespace Welmeno.CardManager.Tests.ViewModels;

public class ReportDiagnosticsViewModelValidatorTests
{
    /// <summary>
    /// The passing rows show that the phone rule accepts a bracketed plus sign, dashes, dots and an
    /// ext. suffix, but not "+(420)".
    /// </summary>
    [Theory]
    [InlineData("", "jan@example.com", "+420 123 456 789", "ReportDiagnosticsView_Tooltip_Name")]
    [InlineData("Jan", "", "+420 123 456 789", "ReportDiagnosticsView_Tooltip_Email1")]
    [InlineData("Jan", "jan.example.com", "+420 123 456 789", "ReportDiagnosticsView_Tooltip_Email2")]
    [InlineData("Jan", "jan@example.com", "", "ReportDiagnosticsView_Tooltip_Phone1")]
    [InlineData("Jan", "jan@example.com", "123 456 789 abc", "ReportDiagnosticsView_Tooltip_Phone2")]
    [InlineData("Jan", "jan@example.com", "+(420) 123", "ReportDiagnosticsView_Tooltip_Phone2")]
    [InlineData("Jan", "jan@example.com", "+420 123 456 789", null)]
    [InlineData("Jan", "jan@example.com", "(+420) 123-456.789", null)]
    [InlineData("Jan", "jan@example.com", "555 1234 ext. 12", null)]
    public void The_support_form_needs_a_name_an_email_and_a_phone_number(string firstName, string email, string phone, string? expected)
    {
        var form = Form<ReportDiagnosticsViewModel>(("firstName", firstName), ("lastName", "Novák"), ("email", email),
            ("phone", phone), ("description", "The card is not read."));

        var result = new ReportDiagnosticsViewModelValidator(Texts).Validate(form);

        // An empty address or number also fails its format rule; the first failure names what is missing.
        Assert.Equal(expected, result.Errors.FirstOrDefault()?.ErrorMessage);
    }
}
