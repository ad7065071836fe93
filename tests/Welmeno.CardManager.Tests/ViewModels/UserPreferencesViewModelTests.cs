using System.Reflection;
using System.Runtime.CompilerServices;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Tests.UI;
using Welmeno.CardManager.ViewModels;
using Xunit;

namespace Welmeno.CardManager.Tests.ViewModels;

public class UserPreferencesViewModelTests
{
    /// <summary>
    /// The check boxes of the preferences dialog: unticking the info log also unticks and disables
    /// the debug log (the woven setters raise PropertyChanged, which the view model's own handler
    /// watches).
    /// </summary>
    [Fact]
    public void UntickingLogInfo_ClearsAndDisablesLogDebug()
    {
        // The constructor copies the main window's title, and no WPF Window can be made here: it runs
        // on an unconstructed instance until it reaches the (null) window, past the handler's initializer.
        var viewModel = (UserPreferencesViewModel)RuntimeHelpers.GetUninitializedObject(typeof(UserPreferencesViewModel));
        var noWindow = Fake.Of<IMainWindowContext>((member, _) => member == "get_MainWindow" ? null : throw new NotSupportedException(member));
        Assert.Throws<TargetInvocationException>(() => typeof(UserPreferencesViewModel).GetConstructors().Single()
            .Invoke(viewModel, [Fake.Of<IUserPreferencesService>((member, _) => throw new NotSupportedException(member)), noWindow, new Localization()]));

        viewModel.LogInfo = true;
        viewModel.LogDebug = true;
        Assert.True(viewModel.LogDebugEnabled);

        viewModel.LogInfo = false;

        Assert.False(viewModel.LogDebug);
        Assert.False(viewModel.LogDebugEnabled);
    }
}
