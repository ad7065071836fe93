using System.Reflection;
using System.Runtime.CompilerServices;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Tests.UI;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Views;
using Xunit;

namespace Welmeno.CardManager.Tests.ViewModels;

public class UserPreferencesViewModelTests
{
    private static UserPreferencesViewModel Create(IUserPreferencesService preferences)
    {
        // The constructor copies the main window's title, and no WPF Window can be made here: it runs
        // on an unconstructed instance until it reaches the (null) window, past the handler's initializer.
        var viewModel = (UserPreferencesViewModel)RuntimeHelpers.GetUninitializedObject(typeof(UserPreferencesViewModel));
        var noWindow = Fake.Of<IMainWindowContext>((member, _) => member == "get_MainWindow" ? null : throw new NotSupportedException(member));
        Assert.Throws<TargetInvocationException>(() => typeof(UserPreferencesViewModel).GetConstructors().Single()
            .Invoke(viewModel, [preferences, noWindow, new Localization()]));
        return viewModel;
    }

    /// <summary>
    /// The check boxes of the preferences dialog: unticking the info log also unticks and disables
    /// the debug log (the woven setters raise PropertyChanged, which the view model's own handler
    /// watches).
    /// </summary>
    [Fact]
    public void UntickingLogInfo_ClearsAndDisablesLogDebug()
    {
        var viewModel = Create(Fake.Of<IUserPreferencesService>((member, _) => throw new NotSupportedException(member)));

        viewModel.LogInfo = true;
        viewModel.LogDebug = true;
        Assert.True(viewModel.LogDebugEnabled);

        viewModel.LogInfo = false;

        Assert.False(viewModel.LogDebug);
        Assert.False(viewModel.LogDebugEnabled);
    }

    /// <summary>
    /// OK saves the ticked log options through the preferences service, keeping the stored rest;
    /// Cancel saves nothing; each closes the dialog with its result. The constructor stops before it
    /// makes the buttons' commands, so the handlers it gives them are run by name.
    /// </summary>
    [Theory]
    [InlineData("SaveUserPreferences", "OK")]
    [InlineData("CancelView", "Cancel")]
    public void OkSavesThroughTheServiceAndCancelSavesNothing(string button, string result)
    {
        var stored = new UserPreferences { LogInfo = true, LogDebug = false };
        UserPreferences? saved = null;
        var viewModel = Create(Fake.Of<IUserPreferencesService>((member, args) => member == "GetPreferences" ? stored : saved = (UserPreferences)args![0]));
        object? closedWith = null;
        viewModel.Host = Fake.Of<IDialogViewHost>((_, args) => closedWith = args![0]);
        viewModel.Run(new NavigationContext());
        viewModel.LogDebug = true;

        typeof(UserPreferencesViewModel).GetMethod(button, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(viewModel, null);

        Assert.Equal(result, closedWith?.ToString());
        Assert.Equal(result == "OK" ? stored : null, saved);
        Assert.Equal(result == "OK", stored.LogDebug);
    }
}
