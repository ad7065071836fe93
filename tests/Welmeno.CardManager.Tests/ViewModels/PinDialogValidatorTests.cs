/*
 * Tests the FluentValidation validators of the PIN dialogs on forms made by Forms.Form, which sets
 * private backing fields on an unconstructed view model. Validate sends one new-PIN pair through
 * any of four dialogs while their other fields hold valid entries, so each length and equality
 * case is checked on every dialog. Further tests cover the unblocking PIN's own limits, the
 * number-PIN allowance, the ProIdQ current-PIN rule, remote unblock on a PIN-pad reader and the
 * PIN password dialog. All length limits come from the program's PinActionsService.
 */
using System.Security;
using FluentValidation;
using FluentValidation.Results;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;
using Xunit;
using static Welmeno.CardManager.Tests.ViewModels.Forms;

namespace Welmeno.CardManager.Tests.ViewModels;

public class PinDialogValidatorTests
{
    /// <summary>
    /// The new PIN and its repeat as the four PIN dialogs take them (card PIN 4 to 8 characters); the other
    /// fields of each form hold a valid entry.
    /// </summary>
    private static ValidationResult Validate(string dialog, string newPin, string newPin2, PinInfo? pin = null)
    {
        // The default card PIN is type PIN, family WinMSPS, 4 to 8 characters.
        pin ??= Pin();
        // Any name not matched, "RemoteUnblockPin" included, falls to the remote-unblock form; for
        // UnblockPin the unblocking PUK allows exactly 8 characters and is given 8, so it adds no
        // error of its own.
        return dialog switch
        {
            "ChangePin" => new ChangePinViewModelValidator(PinActions).Validate(Form<ChangePinViewModel>(
                ("pinInfo", pin), ("pin", "1234"), ("newPin", newPin), ("newPin2", newPin2))),
            "UnblockPin" => new UnblockPinViewModelValidator(PinActions).Validate(Form<UnblockPinViewModel>(
                ("unblockedPinObject", pin), ("unblockedByPinObject", Pin(8, 8, PinType.PUK)), ("unblockByPin", "12345678"),
                ("newPin", newPin), ("newPin2", newPin2))),
            "InitializePin" => new InitializePinViewModelValidator(PinActions).Validate(Form<InitializePinViewModel>(
                ("pinInfo", pin), ("newPin", newPin), ("newPin2", newPin2))),
            _ => new RemoteUnblockPinViewModelValidator(PinActions).Validate(Form<RemoteUnblockPinViewModel>(
                ("pinInfo", pin), ("challengeText", "0A1B 2C3D"), ("cryptogramText", "4E5F 6071"),
                ("newPin", newPin), ("newPin2", newPin2))),
        };
    }

    /// <summary>
    /// Turns the short test labels into resource messages; any other value, null included, passes
    /// through unchanged.
    /// </summary>
    private static string? Message(string? expected) => expected switch
    {
        "short" => StringResources.Validation_ValueTooShort,
        "long" => StringResources.Validation_ValueTooLong,
        "differ" => StringResources.Validation_ValuesNotEquals,
        _ => expected,
    };

    /// <summary>
    /// The same four cases for each dialog against the 4-to-8 rule: empty and 2 characters are too
    /// short, 9 are too long, and 1234 against 4321 differ.
    /// </summary>
    [Theory]
    [InlineData("ChangePin", "", "", "short")]
    [InlineData("ChangePin", "12", "12", "short")]
    [InlineData("ChangePin", "123456789", "123456789", "long")]
    [InlineData("ChangePin", "1234", "4321", "differ")]
    [InlineData("UnblockPin", "", "", "short")]
    [InlineData("UnblockPin", "12", "12", "short")]
    [InlineData("UnblockPin", "123456789", "123456789", "long")]
    [InlineData("UnblockPin", "1234", "4321", "differ")]
    [InlineData("InitializePin", "", "", "short")]
    [InlineData("InitializePin", "12", "12", "short")]
    [InlineData("InitializePin", "123456789", "123456789", "long")]
    [InlineData("InitializePin", "1234", "4321", "differ")]
    [InlineData("RemoteUnblockPin", "", "", "short")]
    [InlineData("RemoteUnblockPin", "12", "12", "short")]
    [InlineData("RemoteUnblockPin", "123456789", "123456789", "long")]
    [InlineData("RemoteUnblockPin", "1234", "4321", "differ")]
    public void An_empty_short_long_or_unequal_new_PIN_is_reported(string dialog, string newPin, string newPin2, string expected)
    {
        var result = Validate(dialog, newPin, newPin2);

        // The view model shows the last failure of a property (ViewModelBase keeps one message each).
        Assert.Equal(Message(expected), result.Errors.Last(e => e.PropertyName == "NewPin2").ErrorMessage);
    }

    [Theory]
    [InlineData("ChangePin")]
    [InlineData("UnblockPin")]
    [InlineData("InitializePin")]
    [InlineData("RemoteUnblockPin")]
    public void A_valid_entry_passes(string dialog)
    {
        // Eight characters equals the card maximum, so the upper bound is inclusive.
        var result = Validate(dialog, "12345678", "12345678");

        // The joined errors become the failure message, showing which rule fired.
        Assert.True(result.IsValid, string.Join("; ", result.Errors));
    }

    [Fact]
    public void Unblocking_checks_the_unblocking_PIN_against_its_own_limits()
    {
        // The PUK takes exactly 8 characters, so its 4-character entry fails, while the new PIN
        // 1234 sits on the PIN minimum and passes.
        var form = Form<UnblockPinViewModel>(("unblockedPinObject", Pin()), ("unblockedByPinObject", Pin(8, 8, PinType.PUK)),
            ("unblockByPin", "1234"), ("newPin", "1234"), ("newPin2", "1234"));

        var result = new UnblockPinViewModelValidator(PinActions).Validate(form);

        // Distinct property names: only UnblockByPin may fail, however many of its rules report.
        Assert.Equal(["UnblockByPin"], result.Errors.Select(e => e.PropertyName).Distinct());
    }

    [Fact]
    public void Changing_a_number_PIN_allows_twice_the_card_maximum()
    {
        // 16 characters is twice the maximum of 8; it is accepted for a Number-type PIN and
        // rejected for the default PIN type.
        Assert.True(Validate("ChangePin", "1234567890123456", "1234567890123456", Pin(4, 8, PinType.Number)).IsValid);
        Assert.False(Validate("ChangePin", "1234567890123456", "1234567890123456").IsValid);
    }

    [Fact]
    public void The_current_PIN_is_asked_at_initialization_only_in_ProIdQ_mode()
    {
        (string, object?)[] values = [("pinInfo", Pin()), ("pin", ""), ("newPin", "1234"), ("newPin2", "1234")];
        var validator = new InitializePinViewModelValidator(PinActions);

        // With the current PIN empty the form is valid without the flag; once proIdQMode is set,
        // Pin fails as too short.
        Assert.True(validator.Validate(Form<InitializePinViewModel>(values)).IsValid);
        // The spread builds a new array, so the shared values stay without the flag.
        Assert.Contains(validator.Validate(Form<InitializePinViewModel>([.. values, ("proIdQMode", true)])).Errors,
            e => e.PropertyName == "Pin" && e.ErrorMessage == StringResources.Validation_ValueTooShort);
    }

    [Fact]
    public void Remote_unblock_on_a_PIN_pad_reader_skips_the_empty_and_minimum_checks_but_not_the_maximum()
    {
        (string, object?)[] values = [("pinInfo", Pin()), ("challengeText", "0A1B"), ("cryptogramText", "4E5F"), ("isPinPadReader", true)];
        var validator = new RemoteUnblockPinViewModelValidator(PinActions);

        // On a PIN-pad reader a form with no new PIN typed is valid, yet a 9-character new PIN
        // still exceeds the maximum of 8.
        Assert.True(validator.Validate(Form<RemoteUnblockPinViewModel>(values)).IsValid);
        Assert.Contains(validator.Validate(Form<RemoteUnblockPinViewModel>([.. values, ("newPin", "123456789")])).Errors,
            e => e.PropertyName == "NewPin" && e.ErrorMessage == StringResources.Validation_ValueTooLong);
    }

    /// <summary>
    /// Builds the SecureString the password dialog holds from plain test text, one character at a
    /// time.
    /// </summary>
    private static SecureString Secure(string text)
    {
        var secure = new SecureString();
        foreach (var c in text)
        {
            secure.AppendChar(c);
        }

        return secure;
    }

    /// <summary>
    /// Texts answers each key with itself, so the expected messages are resource keys; for an
    /// Undefined-family card the test expects no message even for 2 characters.
    /// </summary>
    [Theory]
    [InlineData("", CardFamily.WinMSPS, "GetPinPasswordView_PinPassword_Empty")]
    [InlineData("12", CardFamily.WinMSPS, "GetPinPasswordView_PinPassword_MinLengthNotValid")]
    [InlineData("123456789", CardFamily.WinMSPS, "GetPinPasswordView_PinPassword_MaxLengthNotValid")]
    [InlineData("1234", CardFamily.WinMSPS, null)]
    [InlineData("12", CardFamily.Undefined, null)]
    public void The_PIN_password_dialog_reports_one_message_at_a_time(string password, CardFamily family, string? expected)
    {
        var form = Form<GetPinPasswordViewModel>(("pinInfo", Pin(family: family)), ("password", Secure(password)));

        var result = new GetPinPasswordViewModelValidator(PinActions, Texts).Validate(form);

        // SingleOrDefault throws when more than one error is reported, which holds the dialog to a
        // single message.
        Assert.Equal(expected, result.Errors.SingleOrDefault()?.ErrorMessage);
    }
}
